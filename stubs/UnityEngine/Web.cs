// Stand-in for the Unity engine (not the engine itself): WWW posts its form for real over HTTP and
// waits for the answer, so it is done as soon as it is made.
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        public string text = "", error;
        public bool isDone { get { return true; } }

        public WWW(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(form.fields)).GetAwaiter().GetResult();
                text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (HttpRequestException e)
            {
                error = e.Message;
            }
        }
    }
}
