/*
 * Sends form fields to a URL over HTTP and returns the response body as text. Callers set the
 * method and headers. Submit or SendTo then stores the address and fields, BuildAndSend joins the
 * fields into one encoded string, and SendRequest either posts that string as the body or appends
 * it to the URL for other methods. All state lives in instance fields, so each call reuses
 * whatever was set earlier.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

internal sealed partial class HttpClientHelper
{
    string url;

    NameValueCollection formData;

    NameValueCollection headers;

    RequestMethod method;

    public string GetUrl()
    {
        return url;
    }

    public void SetUrl(string value)
    {
        url = value;
    }

    public NameValueCollection GetFormData()
    {
        return formData;
    }

    public void SetFormData(NameValueCollection value)
    {
        formData = value;
    }

    public NameValueCollection GetHeaders()
    {
        return headers;
    }

    public void SetHeaders(NameValueCollection value)
    {
        headers = value;
    }

    public RequestMethod GetMethod()
    {
        return method;
    }

    public void SetMethod(RequestMethod value)
    {
        method = value;
    }

    public string BuildAndSend()
    {
        var query = new StringBuilder();
        int index;
        // Form data must be set before this runs. With no fields, the query string is empty.
        for (index = 0; index < GetFormData().Count; index++)
        {
            AppendParameter(ref query, GetFormData().GetKey(index), GetFormData()[index]);
        }

        return SendRequest(GetUrl(), query.ToString());
    }

    public string SendTo(string address)
    {
        SetUrl(address);
        return BuildAndSend();
    }

    public string Submit(string address, NameValueCollection data)
    {
        SetFormData(data);
        // A null or empty address falls back to the URL already stored.
        return SendTo(string.IsNullOrEmpty(address) ? GetUrl() : address);
    }

    private string SendRequest(string address, string data)
    {
        HttpWebRequest request = null;
        if (GetMethod() == RequestMethod.Post)
        {
            Uri uri = new Uri(address);
            request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = StringTable.GetString(-426034677);
            request.ContentType = StringTable.GetString(-426034690);
            // The length is the UTF-8 byte count, which matches the bytes written below rather
            // than the character count.
            request.ContentLength = Encoding.UTF8.GetByteCount(data);
            // Headers are copied only on the post branch, and the header collection must be set
            // for it.
            foreach (string key in this.GetHeaders().AllKeys)
            {
                request.Headers.Add(key, this.GetHeaders()[key]);
            }

            using (Stream requestStream = request.GetRequestStream())
            {
                var encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(data);
                requestStream.Write(bytes, 0, bytes.Length);
            }
        }
        else
        {
            // Other methods put the fields in the URL. It is built from the stored URL, which
            // SendTo has just set to the same address.
            var uri = new Uri(GetUrl() + StringTable.GetString(-426034730) + data);
            request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = StringTable.GetString(-426034738);
        }

        using (var response = (HttpWebResponse)request.GetResponse())
        using (Stream responseStream = response.GetResponseStream())
        using (var reader = new StreamReader(responseStream, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Separates pairs with '&amp;' and URL-encodes only the value, so fields a=1 and b='x y' give
    /// a=1&amp;b=x+y. Keys are appended as given.
    /// </summary>
    private void AppendParameter(ref StringBuilder builder, string key, string value)
    {
        if (builder == null)
        {
            builder = new StringBuilder();
        }

        if (builder.Length > 0)
        {
            builder.Append('&');
        }

        builder.Append(key);
        builder.Append('=');
        builder.Append(System.Web.HttpUtility.UrlEncode(value));
    }
}
