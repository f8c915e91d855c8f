/*
 * Empty class with no members; an instance carries nothing beyond its type.
 */
namespace priroRo.Organizer.OP.Manager.Events
{
    public class BackupWizardCancelMessage
    { 
    }
}
