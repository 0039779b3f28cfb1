namespace Weldeza.Networking.Network
{
    /// <summary>
    /// Written as "name/version", fit for the User-Agent header.
    /// </summary>
    public sealed class UserAgent
    {
        private readonly string name;
        private readonly string version;

        public UserAgent(string name, string version)
        {
            this.name = name;
            this.version = version;
        }

        public override string ToString() => $"{name}/{version}";
    }
}
