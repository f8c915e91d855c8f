namespace PriroRo.Organizer.Server.Code
{
    /// <summary>
    /// The program's message texts come from a hidden string table that is not in the tree; without
    /// it every message is empty (an empty property name tells bindings that every property
    /// changed).
    /// </summary>
    public static class Messages
    {
        public static string GetMessage(int id)
        {
            return string.Empty;
        }
    }
}
