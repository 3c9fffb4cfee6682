using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace SearchForCollaborators.Tests
{
    // Opens a page of the started site and posts its form back as a browser does (full postbacks).
    class Browser
    {
        /// <summary>
        /// All Browser instances share this one client, so they also share its handler's cookies.
        /// </summary>
        static readonly HttpClient Client = new HttpClient();

        public string Url { get; private set; }

        public string Html { get; private set; }

        public Browser Open(string url)
        {
            Url = url;
            Html = Client.GetStringAsync(url).Result;
            return this;
        }

        // The name of the form field of the control whose ID ends the name
        public string Field(string id)
        {
            // The id goes into the pattern unescaped, so it must hold no regex metacharacters. For
            // "txtMessage", a field named "ctl00$x$txtMessage" matches. The result is "" when no
            // field matches.
            return Regex.Match(Html, "name=\"([^\"]*\\$" + id + ")\"").Groups[1].Value;
        }

        // The postback target of the link that shows the text
        public string Link(string text)
        {
            // Quotes are matched as &#39; because the page writes them HTML-encoded. Only links
            // with an empty postback argument are found, and the result is "" otherwise.
            return Regex.Match(Html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">" + Regex.Escape(text) + "</a>").Groups[1].Value;
        }

        public Browser PostBack(string target, string argument, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Only hidden inputs written with name, id and value in this order are carried back.
            // Their values are decoded because FormUrlEncodedContent encodes them again.
            foreach (Match hidden in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            // These are set after the hidden inputs so that they replace the page's own values.
            form["__EVENTTARGET"] = target;
            form["__EVENTARGUMENT"] = argument;
            // The fields come as name, value pairs; an odd count throws on the last name.
            for (int i = 0; i < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            // The form always goes to the last opened Url, whatever the page's form action says.
            Html = Client.PostAsync(Url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
            return this;
        }

        public Browser Click(string imageButton, params string[] fields)
        {
            string name = Field(imageButton);
            // An image button posts its click point as name.x and name.y rather than an event
            // target, so the target stays empty.
            return PostBack("", "", fields.Concat(new[] { name + ".x", "1", name + ".y", "1" }).ToArray());
        }
    }
}
