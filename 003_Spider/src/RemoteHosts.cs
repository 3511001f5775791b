namespace Spider
{
    /// <summary>
    /// Where the calls to remote services go. With no Base each call goes to its own address; the
    /// program's start sets Base (from TARANTULA_SERVICES) to send each one, with its own path and
    /// query, to that address instead.
    /// </summary>
    public static class RemoteHosts
    {
        public static string Base { get; set; }

        public static string Url(string address) =>
            string.IsNullOrEmpty(Base) ? address : Base.TrimEnd('/') + new Uri(address).PathAndQuery;
    }
}
