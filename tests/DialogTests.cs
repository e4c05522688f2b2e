/*
 * Starts the example dialog script as a separate bash process and downloads the page it serves.
 * The config is passed in the query string. The test then checks the page with regular expressions
 * for each field, the output variable option and the configured list name.
 */
namespace Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Threading;
    using Xunit;

    public class DialogTests
    {
        /// <summary>
        /// Serves the dialog as the README starts it, opens it with a config, and finds each of its
        /// fields and the config handed to its script.
        /// </summary>
        [Fact]
        public void TheDialogOpensWithItsFieldsAndTheConfig()
        {
            // The script path is resolved from the test binary's directory, four levels up.
            // Standard output is redirected so the server's URL can be read, and standard input so
            // the test can close it.
            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/dialog.sh")) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.EnvironmentVariables["PORT"] = "8090";
            string page = null;
            using (Process server = Process.Start(start))
            {
                // The script's first output line is taken as the base URL. The query adds one
                // output variable, Result, and a URL-escaped config XML that sets ListName to
                // My-List.
                string url = server.StandardOutput.ReadLine() + "?variables=Result&config=" + Uri.EscapeDataString("<NWActionConfig><Parameters><Parameter Name=\"ListName\"><PrimitiveValue Value=\"My-List\" /></Parameter></Parameters></NWActionConfig>");
                // The server may not answer at once. Each WebException means another try after a
                // one-second pause, for up to 60 tries; page stays null if none succeeds.
                for (int attempt = 0; page == null && attempt < 60; attempt++)
                {
                    try
                    {
                        page = new WebClient().DownloadString(url);
                    }
                    catch (WebException)
                    {
                        Thread.Sleep(1000);
                    }
                }
                // Standard input is closed before waiting for the script to exit.
                server.StandardInput.Close();
                server.WaitForExit();
            }

            Assert.NotNull(page);
            // Each pattern pairs a label with the input id that follows it. The select must offer
            // Result, taken from the variables parameter, and My-List must appear from the config.
            foreach (string field in new[] { "List Name\\s*</td><td>\\s*<input type=\"text\" id=\"DialogBody_ConfigurationProperty1_refListName\"", "Item ID\\s*</td><td>\\s*<input type=\"text\" id=\"DialogBody_ConfigurationProperty2_refItemID\"", "Attachment URL\\s*</td><td>\\s*<input type=\"text\" id=\"DialogBody_ConfigurationProperty3_refAttachmentURL\"", "<select [^>]*id=\"DialogBody_SingleColumnConfigurationProperty1_resultOutput\">\\s*<option value=\"Result\">", "Capture errors", "My-List" })
            {
                Assert.Matches(field, page);
            }
        }
    }
}
