using System.IO;
using System.Net;
using System.Text;

namespace UCAgent.Utils {
	/// <summary>
	/// Utility clas which allows checking for updates. 
	/// </summary>
	public class Updater {

		private const string VERSION_URL = "http://www.updates.example/ucontrol/version-win";
	
		/// <summary>
		/// Network errors and a reply that is not an integer surface as exceptions. The response is
		/// closed even when reading fails.
		/// </summary>
		public static int GetLastVersionAvailable() {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(VERSION_URL);
			request.Method = "GET";
			WebResponse response = request.GetResponse();        
			var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
			string content;
			try {
				content = reader.ReadToEnd();
			} finally {
				reader.Close();
				response.Close();
			}
			return int.Parse(content);
        }
	}
}
