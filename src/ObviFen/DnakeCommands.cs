namespace ObviFen
{
    /// <summary>
    /// Requests of the legacy (port 8400) device protocol.
    /// </summary>
    public static class DnakeCommands
    {
        /// <summary>
        /// Legacy search request; devices answer with an event holding their id, ip and mac.
        /// </summary>
        public const string DnakeDiscoveryCommand = "<?xml version=\"1.0\" ?>\n<event>\n\t<active>search</active>\n\t<type>req</type>\n</event>\n";
    }
}
