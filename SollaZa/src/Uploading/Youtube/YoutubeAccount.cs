/*
 * Drives YouTube uploads through the GData API in three steps. Authenticate gets OAuth tokens
 * through the browser sign-in. GenerateResumableUploadURI sends the video metadata as an Atom
 * entry and receives an upload address. DoUpload streams the file to that address and returns a
 * value read from the reply. UploadUriResult carries the outcome of the middle step, so callers
 * can tell NotLinked apart from other errors.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SollaZa.Uploading.OAuth2;

namespace SollaZa.Uploading.Youtube
{
	public class UploadUriResult
	{
		public readonly UploadUriResultType Type;
		public readonly Uri Uri;
		public readonly string Error;

		public UploadUriResult(UploadUriResultType type, Uri uri, string error)
		{
			this.Type = type;
			this.Uri = uri;
			this.Error = error;
		}
	}

	public static class YoutubeApi
	{
		public static readonly Uri LinkYoutubeUri = new Uri("https://accounts.google.com/ServiceLogin?continue=https%3A%2F%2Fwww.youtube.com%2Fcreate_channel");

		public static AuthTokens Authenticate(string clientId, string clientSecret)
		{
			// The out-of-band redirect makes Google show the code in the result page instead of
			// redirecting, and WebBrowserView reads it from the page title.
			string authUrl = "https://accounts.google.com/o/oauth2/auth?client_id=";
			authUrl += Uri.EscapeDataString(clientId);
			authUrl += "&redirect_uri=";
			authUrl += Uri.EscapeDataString("urn:ietf:wg:oauth:2.0:oob"); 
			authUrl += "&response_type=code&scope=";
			authUrl += Uri.EscapeDataString("https://www.googleapis.com/auth/youtube");

			Uri startUri = new Uri(authUrl);
			string authCode = WebBrowserView.Show(startUri);
			return Authenticator.Authenticate(clientId, clientSecret, authCode);
		}

		public static UploadUriResult GenerateResumableUploadURI(string access_token, string youtubeDevKey, string title, string desc, string keywords, string category)
		{
			HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(new Uri("https://uploads.gdata.youtube.com/resumable/feeds/api/users/default/uploads"));
			wr.ContentType = "application/atom+xml; charset=UTF-8";
			wr.Headers.Add("Authorization", "Bearer " + access_token);
			wr.Headers.Add("GData-Version", "2");
			wr.Headers.Add("X-GData-Key", "key=" + youtubeDevKey);
			wr.Headers.Add("Slug", "ENTERVID");
			wr.Host = "uploads.gdata.youtube.com";

			string xmlRequest = GetXmlRequest(title, desc, keywords, category);

			byte[] byteArray = Encoding.UTF8.GetBytes(xmlRequest);
			wr.ContentLength = byteArray.Length;
			wr.Method = "POST";
			using (Stream strmRemoteStream = wr.GetRequestStream())
			{
				strmRemoteStream.Write(byteArray, 0, byteArray.Length);
			}

			// Only the response is guarded here, so errors while sending the metadata propagate to
			// the caller.
			try
			{
				using (WebResponse response = wr.GetResponse())
				{
					// The Location header holds the address that the file bytes are PUT to.
					string location = response.Headers.Get("Location");
					return new UploadUriResult(UploadUriResultType.Success, new Uri(location), null);
				}
			}
			catch (WebException e)
			{
				// A 401 in the error message is reported as NotLinked, and any other web error
				// keeps its message.
				if (e.Message.Contains("401"))
				{
					return new UploadUriResult(UploadUriResultType.NotLinked, null, null);
				}
				return new UploadUriResult(UploadUriResultType.OtherError, null, e.Message);
			}
		}

		private static string GetXmlRequest(string title, string description, string keywords, string category)
		{
			XDeclaration declaration = new XDeclaration("1.0", null, null);

			XNamespace atomNamespace = "http://www.w3.org/2005/Atom";
			XNamespace mediaNamespace = "http://search.yahoo.com/mrss/";
			XNamespace ytNamespace = "http://gdata.youtube.com/schemas/2007";

			XDocument doc = new XDocument(declaration,
				new XElement(atomNamespace + "entry",
					new XAttribute("xmlns", "http://www.w3.org/2005/Atom"),
					new XAttribute(XNamespace.Xmlns + "media", "http://search.yahoo.com/mrss/"),
					new XAttribute(XNamespace.Xmlns + "yt", "http://gdata.youtube.com/schemas/2007"),

				new XElement(mediaNamespace + "group",
						 new XElement(mediaNamespace + "title", new XAttribute("type", "plain"), title
						 ),
						 new XElement(mediaNamespace + "description", new XAttribute("type", "plain"), description
						 ),

						 new XElement(mediaNamespace + "category", new XAttribute("scheme", "http://gdata.youtube.com/schemas/2007/categories.cat"), category
						 ),
						 new XElement(mediaNamespace + "keywords", keywords
						 )
						)
				));

			// XDocument.ToString leaves out the declaration, so it is prepended here; with null
			// encoding and standalone it reads <?xml version="1.0"?>.
			return doc.Declaration + doc.ToString();
		}

		public static string DoUpload(string filePath, Uri uploadUri, Action<float> progressCallback)
		{
			HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(uploadUri);
			wr.Method = "PUT";

			using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				wr.ContentType = "application/octet-stream";
				// ContentLength must equal the number of bytes written, so it is set from the file
				// size before any write.
				wr.ContentLength = fs.Length;

				using (Stream rs = wr.GetRequestStream())
				{
					byte[] fileBytes = new byte[2048];
					long contentSent = 0;
					long totalContent = fs.Length;

					int bytesRead;
					// Progress is reported before the chunk's bytes are counted, and the loop
					// stops after the first read shorter than the 2048-byte buffer. For a
					// 5000-byte file the reads are 2048, 2048 and 904 bytes, reporting 0, 0.4096
					// and 0.8192, then 1 after the stream closes. A callback that throws ends the
					// upload mid-stream.
					do {
						bytesRead = fs.Read(fileBytes, 0, fileBytes.Length);
						rs.Write(fileBytes, 0, bytesRead);
						float progress = (float)contentSent / totalContent;
						progressCallback(progress);
						contentSent += bytesRead;
					} while (bytesRead >= fileBytes.Length) ;
				}
			}
			progressCallback(1f);

			WebResponse response = wr.GetResponse();
			StreamReader rd = new StreamReader(response.GetResponseStream());
			string responseText = rd.ReadToEnd();

			rd.Close();

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(responseText);
			XmlNodeList watchNode = xmlDoc.GetElementsByTagName("media:player");

			// The returned value is the first attribute of the first media:player element. A reply
			// without that element throws here.
			return watchNode[0].Attributes[0].InnerText;
		}
	}
}
