using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elnerex.Wildcat.RestClient;
using Elnerex.Wildcat.RestClient.Wildcat;

namespace Example
{
    /// <summary>
    /// Connects with a queued connect, lists the top folder's folders and files, disconnects and
    /// prints what came back. Usage: Example URL USER PASSWORD CERTIFICATE CERTIFICATE_PASSWORD
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var client = WildcatClient.GetRestClient();
            var settings = new WildcatConnectionSettings
            {
                Url = args[0],
                CertificatePath = args[3],
                CertificatePassword = args[4],
                ProductName = "WildcatExample",
                Version = "1.0",
                AcceptLanguageString = "en-US"
            };
            var exitCode = 0;
            Action<IRestRequestError> fail = error =>
            {
                Console.WriteLine("Request failed: HTTP " + error.HttpStatusCode + ", error code " + error.RestErrorCode);
                exitCode = 1;
                Application.Exit();
            };
            Action disconnect = () => client.QueueDisconnectRequest(new Callbacks(_ => Application.Exit(), fail));
            Action<WildcatFolder> listTopFolder = top =>
            {
                Console.WriteLine("Top folder: " + top.Name + " (" + top.SubFolderCount + " folders, " + top.FileCount + " files)");
                client.QueueRequest(new WildcatGetFolderListRequest(top.Id, false, new Callbacks(folders =>
                {
                    foreach (var folder in (List<WildcatFolder>)folders)
                    {
                        Console.WriteLine("  [folder] " + folder.Name);
                    }
                    client.QueueRequest(new WildcatGetFileListRequest(top.Id, false, new Callbacks(files =>
                    {
                        foreach (var file in (List<WildcatFile>)files)
                        {
                            Console.WriteLine("  [file]   " + file.Name + " (" + file.Size + " bytes)");
                        }
                        disconnect();
                    }, fail)));
                }, fail)));
            };
            var connect = new Callbacks(reply =>
            {
                Console.WriteLine("Signed in as " + ((WildcatConnectResponseData)reply).User.DisplayName);
                client.QueueRequest(new WildcatGetFolderListRequest(null, false, new Callbacks(tops => listTopFolder(((List<WildcatFolder>)tops)[0]), fail)));
            }, fail);
            if (!client.QueueConnectRequest(args[1], args[2], settings, connect))
            {
                Console.WriteLine("The connection settings are not valid.");
                return 1;
            }
            Application.Run();
            return exitCode;
        }

        private class Callbacks : RestRequestCallbacks
        {
            private readonly Action<object> _completed;
            private readonly Action<IRestRequestError> _failed;

            public Callbacks(Action<object> completed, Action<IRestRequestError> failed)
            {
                _completed = completed;
                _failed = failed;
            }

            public override void OnRequestCompleted()
            {
                _completed(Result);
            }

            public override void OnRequestFailed(IRestRequestError restError, bool retrying = false)
            {
                if (!retrying)
                {
                    _failed(restError);
                }
            }
        }
    }
}
