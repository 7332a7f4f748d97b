// Stand-in for UnityEngine.WWW and WWWForm: a real HTTP request; the texture is a blank one of the image's size.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
  public class WWWForm {
    internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
    public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
  }

  public class WWW : IEnumerator, IDisposable {
    static readonly HttpClient client = new HttpClient();
    static int _inFlight;
    /// <summary>Requests not answered yet.</summary>
    public static int inFlight => _inFlight;
    readonly Task<byte[]> request;
    /// <summary>The answer's headers, by name in any case.</summary>
    public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public WWW(string url) : this(url, null) { }
    public WWW(string url, WWWForm form) {
      Interlocked.Increment(ref _inFlight);
      request = fetch(url, form, responseHeaders);
      // The continuation has no condition, so the count drops when the request ends in any way:
      // success, fault or cancellation.
      request.ContinueWith(_ => Interlocked.Decrement(ref _inFlight));
    }

    static async Task<byte[]> fetch(string url, WWWForm form, Dictionary<string, string> headers) {
      var response = form == null
        ? await client.GetAsync(url).ConfigureAwait(false)
        : await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
      foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
      if (!response.IsSuccessStatusCode) throw new HttpRequestException($"{(int) response.StatusCode} {response.ReasonPhrase}");
      return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
    }

    public bool isDone => request.IsCompleted;
    public string error => request.IsFaulted ? request.Exception.GetBaseException().Message : request.IsCanceled ? "Cancelled" : null;
    public byte[] bytes => request.Status == TaskStatus.RanToCompletion ? request.Result : new byte[0];
    public string text => Encoding.UTF8.GetString(bytes);

    public Texture2D texture {
      get {
        var b = bytes;
        var png = b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
        // Any body that is not a PNG, a JPEG included, gives an 8×8 texture here, whereas Unity
        // decodes both formats; width and height are read from the big-endian words at bytes 16
        // and 20 of the PNG header.
        return png ? new Texture2D(bigEndian(b, 16), bigEndian(b, 20)) : new Texture2D(8, 8);
      }
    }
    static int bigEndian(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

    public void Dispose() { }
    object IEnumerator.Current => null;
    bool IEnumerator.MoveNext() => !isDone;
    void IEnumerator.Reset() { }
  }
}
