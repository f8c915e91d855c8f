/*
 * Distinguishes a trial limit counted in days from one counted in runtime minutes.
 */
namespace Licensing
{
    internal enum TrialLimit
    {
        Trial_Days = 0,
        Runtime_Minutes = 1
    }
}
