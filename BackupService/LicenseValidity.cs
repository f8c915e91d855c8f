namespace PriroRo.Organizer.Server
{
    public enum LicenseValidity
    {
        Valid,
        Invalid,
        Trial,
        TrialAboutToExpire
    }
}
