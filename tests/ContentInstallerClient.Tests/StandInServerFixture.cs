namespace ContentInstallerClient.Tests
{
    using System;
    using Xunit;

    /// <summary>
    /// One stand-in server on the prefix that the program's settings name, shared by every test
    /// class.
    /// </summary>
    public sealed class StandInServerFixture : IDisposable
    {
        public StandInServerFixture()
        {
            this.Server = new StandInServer.Server(StandInServer.Server.DefaultPrefix, null);
            this.Server.Start();
        }

        public StandInServer.Server Server { get; private set; }

        public Uri Url(string path)
        {
            return new Uri(new Uri(StandInServer.Server.DefaultPrefix), path);
        }

        public void Dispose()
        {
            this.Server.Dispose();
        }
    }

    [CollectionDefinition("StandInServer")]
    public class StandInServerCollection : ICollectionFixture<StandInServerFixture>
    {
    }
}
