/*
 * Captures a visual face credential from a device through the server's REST API and stores it on a
 * user. ScanVisualFace requests the device's face credential with the session id header, then
 * reads the normalized image, both templates and the flag from the first face. It hands these to
 * RegisterVisualFaceToUser, which can create the user first and then PUTs the credential JSON to
 * the user. Both methods return 1 on success and -1 on failure, and add failures to 이벤트리스트.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

using System.Threading.Tasks;
using System.Windows.Forms;


namespace BSControl
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Returns whatever RegisterVisualFaceToUser returns, or -1 if the scan request fails.
		/// newUser is passed through so the user is created before the credential is attached.
		/// </summary>
		private async Task<int> ScanVisualFace(string UserID, string deviceID, bool newUser = false)
        {
            HttpClient client = new HttpClient(new HttpClientHandler());
            client.DefaultRequestHeaders.ExpectContinue = false;
            client.DefaultRequestHeaders.ConnectionClose = true;
            client.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());
			string url = string.Concat("https://", 환경설정변수.getInstance().서버아이피, "/api/devices/", deviceID, "/credentials/face?pose_sensitivity=0&nonBlock=true");
			HttpResponseMessage response = client.GetAsync(url).Result;
			if (response.IsSuccessStatusCode)
			{
				dynamic responseBody = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
				// Only the first entry of faces is read. templates[0] supplies template_ex and
				// templates[1] supplies template_ex_ir, the same order as the templates array in
				// the PUT body.
				string template_ex_normalized_image = responseBody.credentials.faces[0].template_ex_normalized_image;
				string template_ex = responseBody.credentials.faces[0].templates[0].template_ex;
				string template_ex_ir = responseBody.credentials.faces[0].templates[1].template_ex_ir;
				string flag = responseBody.credentials.faces[0].flag;
				return RegisterVisualFaceToUser(UserID, template_ex_normalized_image, template_ex, template_ex_ir, flag, newUser);
			} 
			else
			{
				이벤트리스트.Rows.Add("Scan VISUAL FACE Failed.");
				이벤트리스트.Rows.Add(response.ToString());
				return -1;
			}
		}

		private int RegisterVisualFaceToUser(string UserID, string template_ex_normalized_image, string template_ex, string template_ex_ir, string flag, bool newUser = false)
		{
			// Without a session id it returns -1 before sending any request, and nothing is
			// logged.
			if (socket.GetSessionID() == null)
			{
				return -1;
			}
			HttpClient client = new HttpClient(new HttpClientHandler());
			client.DefaultRequestHeaders.ExpectContinue = false;
			client.DefaultRequestHeaders.ConnectionClose = true;
			client.DefaultRequestHeaders.Add("bs-session-id", socket.GetSessionID());
			if (newUser)
			{
				// The expiry string is the date picker text, then "T", then the time picker text,
				// then ".00Z".
				CreateUserTask(
                     UserID
                    ,이름박스.Text
                    ,휴대폰번호박스.Text
                    ,만료일피커.Text + "T" + 만료시피커.Text + ".00Z");
			}
			string url = string.Concat("https://", 환경설정변수.getInstance().서버아이피, "/api/users/", UserID);
			// In the JSON body, template_ex is paired with credential_bin_type "5" and
			// template_ex_ir with "6".
			StringContent requestContent = new StringContent("{\"User\": {\"credentials\": {\"visualFaces\": [{\"template_ex_normalized_image\": \"" + template_ex_normalized_image + "\",\"templates\": [{\"template_ex\": \"" + template_ex + "\",\"credential_bin_type\": \"5\"},{\"template_ex_ir\": \"" + template_ex_ir + "\",\"credential_bin_type\": \"6\"}],\"flag\": \"" + flag + "\",\"useProfile\": \"false\"}]}}}", System.Text.Encoding.UTF8, "application/json");
			// Any success status on the PUT to /api/users/{UserID} returns 1.
			HttpResponseMessage response = client.PutAsync(url, requestContent).Result;
			if (response.IsSuccessStatusCode)
			{
				return 1;
			} 
			이벤트리스트.Rows.Add("Failed to Register VISUAL FACE to User(" + UserID + ")");
			이벤트리스트.Rows.Add(response.ToString());
			return -1;
		}

	}

}
