/*
 * Supports an OAuth 2.0 sign-in against Google's endpoints. WebBrowserView shows the consent page
 * in a modal window and pulls the authorization code from the result page. Authenticator then
 * trades that code for tokens through WebRequestPost, and AuthTokens carries the pair back to the
 * caller. Both steps block the calling thread. A denial, a missing refresh token and a failed
 * response all surface as ApplicationException.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Collections.Generic;

using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace SollaZa.Uploading.OAuth2
{
    public class AuthTokens
    {
        public readonly string AccessToken;
        public readonly string RefreshToken;

        public AuthTokens(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }
    }

    public static class WebRequestPost
    {
        /// <summary>
        /// Items are joined with &amp; exactly as given, so each must already be a URL-encoded
        /// key=value pair. Errors while opening or writing the request stream propagate unwrapped,
        /// and only failures while getting or reading the response are wrapped.
        /// </summary>
        public static string Post(string url, List<string> postDataItems)
        {
            // Set URL and Method
            WebRequest wr = WebRequest.Create(url);

            string postData = string.Join("&", postDataItems.ToArray());
            byte[] bytedata = Encoding.UTF8.GetBytes(postData);
            wr.Method = "POST";
            wr.ContentType = "application/x-www-form-urlencoded";
            wr.ContentLength = bytedata.Length;

            // Do POST
            Stream requestStream = wr.GetRequestStream();
            try
            {
                requestStream.Write(bytedata, 0, bytedata.Length);
            }
            finally
            {
                requestStream.Close();
            }

            // Get response
            try
            {
                // Get the response stream; the response is closed on every path.
                using (WebResponse response = wr.GetResponse())
                {
                    requestStream = response.GetResponseStream();

                    // Open the stream using a StreamReader for easy access.
                    StreamReader reader = new StreamReader(requestStream);
                    // Read the content.
                    string result = reader.ReadToEnd();

                    // Cleanup the streams and the response.
                    reader.Close();
                    requestStream.Close();
                    response.Close();

                    return result;
                }
            }
            catch (Exception e)
            {
                // The real cause goes to the caller, which reports ApplicationException.
                throw new ApplicationException(e.Message, e);
            }
        }
    }

    public static class Authenticator
    {
        public static AuthTokens Authenticate(string clientId, string clientSecret, string authCode)
        {
            string url = "https://accounts.google.com/o/oauth2/token";
            List<string> postData = new List<string>();
            // The redirect_uri must match the one used when the code was requested, so this call
            // and YoutubeApi.Authenticate both use the out-of-band value.
            postData.Add("code=" + authCode);
            postData.Add("client_id=" + clientId);
            postData.Add("client_secret=" + clientSecret);
            postData.Add("redirect_uri=urn:ietf:wg:oauth:2.0:oob");
            postData.Add("grant_type=authorization_code");
            string response = WebRequestPost.Post(url, postData);

            JObject json = JObject.Parse(response);
            JToken refresh_token = json.SelectToken("refresh_token");
            // A response without a refresh token is treated as a failure, and the whole response
            // body becomes the exception message.
            if (refresh_token == null)
            {
                throw new ApplicationException(response);
            }
            string refreshToken = refresh_token.ToString();
            string accessToken = json.SelectToken("access_token").ToString();
            return new AuthTokens(accessToken, refreshToken);
        }
    }

    public static class WebBrowserView
    {
        /// <summary>
        /// Blocks in ShowDialog until the page handler or the user closes the window. If the user
        /// closes it, result stays null and this is reported as Permission denied. The WebBrowser
        /// control needs a single-threaded apartment thread.
        /// </summary>
        public static string Show(Uri startUri)
        {
            string result = null;

            Form form = new Form();
            WebBrowser wbc = new WebBrowser();
            wbc.Dock = DockStyle.Fill;
            wbc.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(
                delegate(object sender, WebBrowserDocumentCompletedEventArgs e)
                {
                    // Runs after every page load. Only a title showing success or denial closes
                    // the window; any other page keeps the dialog open for the user.
                    if (IsSuccess(wbc.DocumentTitle))
                    {
                        result = ParseAuthCode(wbc.DocumentTitle, wbc.DocumentText);
                        form.Close();
                    }
                    else if (IsDenied(wbc.DocumentTitle))
                    {
                        result = null;
                        form.Close();
                    }
                });
            form.Width = 800; form.Height = 600;
            form.Controls.Add(wbc);

            wbc.Navigate(startUri);
            form.ShowDialog();
            // Disposing the form also disposes the browser it holds.
            form.Dispose();

            if (result == null)
            {
                throw new ApplicationException("Permission denied");
            }

            return result;
        }

        /// <summary>
        /// Both checks lower-case the title first, so they match regardless of case.
        /// </summary>
        static bool IsSuccess(string title)
        {
            title = title.ToLower();
            return (title.IndexOf("success code") > -1);
        }

        static bool IsDenied(string title)
        {
            title = title.ToLower();
            return (title.IndexOf("denied error=") > -1);
        }

        static string ParseAuthCode(string title, string documentText)
        {
            // Takes the code from the title, finds its first occurrence after the id="code" marker
            // in the page, and reads up to the next double quote, so the returned value comes from
            // the page markup. For a title "Success code=4/ab" and markup containing id="code"
            // value="4/ab", the result is 4/ab.
            string code = title.Replace("Success code=", "");
            int index = documentText.IndexOf("id=\"code\"");
            index = documentText.IndexOf(code, index);
            int endex = documentText.IndexOf('"', index);
            return documentText.Substring(index, endex - index);
        }
    }
}
