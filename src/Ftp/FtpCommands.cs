using System;
using System.Threading.Tasks;
using BrutalLegendModManager.Utilities;
using FluentFTP;

namespace BrutalLegendModManager.Ftp
{
    /// <summary>
    /// Runs FTP actions against one server, each on a connection of its own, so a background
    /// call and a window call never share a client.
    /// </summary>
    internal class FtpCommands
    {
        private readonly string host;
        private readonly int port;
        private readonly string user;
        private readonly string password;

        /// <summary>
        /// Takes host, port (21 when none), user and password from "ftp://user:password@host:port".
        /// </summary>
        internal FtpCommands(Uri ftpUrl)
        {
            Ensure.ArgNotNull(ftpUrl, nameof(ftpUrl));

            this.host = ftpUrl.Host;
            this.port = ftpUrl.Port > 0 ? ftpUrl.Port : 21;
            var userInfo = ftpUrl.UserInfo.Split(new[] { ':' }, 2);
            this.user = Uri.UnescapeDataString(userInfo[0]);
            this.password = userInfo.Length > 1 ? Uri.UnescapeDataString(userInfo[1]) : string.Empty;
        }

        internal async Task Do(Func<FtpClient, Task> action)
        {
            Ensure.ArgNotNull(action, nameof(action));

            await this.Get<object>(async ftp =>
            {
                await action(ftp);
                return null;
            });
        }

        /// <summary>
        /// Connects a new client, runs the action and disconnects. The client is disposed even
        /// when the action throws.
        /// </summary>
        internal async Task<T> Get<T>(Func<FtpClient, Task<T>> action)
        {
            Ensure.ArgNotNull(action, nameof(action));

            using (var ftp = new FtpClient(this.host, this.port, this.user, this.password))
            {
                await ftp.ConnectAsync();
                var result = await action(ftp);
                await ftp.DisconnectAsync();
                return result;
            }
        }
    }
}
