// Stand-in for UnityEngine.WWW: real HTTP GET/POST on this machine. Hosts the scripts name are sent
// to the address that WWW.HostMap gives them (the loopback stand-ins of the game's servers); a host
// that is not in the map fails at once, as a device with no network would. file:// URLs read files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>host (or host:port) -> host:port on this machine.</summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        readonly Task task;
        byte[] result;
        string errorText;

        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Task.Run(() => Fetch(url, postData, headers));
        }

        /// <summary>Maps a URL's host through HostMap; null when the host is not reachable here.</summary>
        public static string MapUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return null;
            if (uri.IsFile) return url;
            string target;
            if (!HostMap.TryGetValue(uri.Authority, out target) && !HostMap.TryGetValue(uri.Host, out target))
            {
                if (uri.IsLoopback) return url;
                return null;
            }
            return "http://" + target + uri.PathAndQuery;
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var mapped = MapUrl(url);
                if (mapped == null) { errorText = "Cannot resolve destination host"; return; }
                var uri = new Uri(mapped);
                if (uri.IsFile)
                {
                    if (File.Exists(uri.LocalPath)) result = File.ReadAllBytes(uri.LocalPath);
                    else errorText = "Couldn't open file " + uri.LocalPath;
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    result = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public override bool keepWaiting { get { return !task.IsCompleted; } }
        /// <summary>
        /// Progress jumps from 0 straight to 1 when the task completes, unlike Unity, which reports
        /// fractional download progress along the way.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? errorText : null; } }
        public byte[] bytes { get { return isDone && result != null ? result : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

        /// <summary>Waits for the request; the frame loop never does this, tests may.</summary>
        public void WaitUntilDone() { task.Wait(); }

        /// <summary>
        /// The threeD and stream arguments are ignored, and the whole download is decoded into one
        /// clip at once.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            return AudioDecoder.Decode(bytes, audioType, Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath));
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

        /// <summary>
        /// Empty in this stub, unlike Unity, where Dispose aborts a download that is still in
        /// progress.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Turns downloaded audio into a clip: MPEG through the NLayer decoder, WAV directly.</summary>
    internal static class AudioDecoder
    {
        internal static AudioClip Decode(byte[] data, AudioType type, string name)
        {
            if (data == null || data.Length == 0) return null;
            if (type == AudioType.MPEG)
            {
                using (var mpeg = new NLayer.MpegFile(new MemoryStream(data)))
                {
                    var samples = new List<float>();
                    var buffer = new float[4096];
                    int read;
                    while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0) samples.AddRange(buffer.Take(read));
                    var clip = AudioClip.Create(name, samples.Count / mpeg.Channels, mpeg.Channels, mpeg.SampleRate, false);
                    clip.SetData(samples.ToArray(), 0);
                    return clip;
                }
            }
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            int rate;
            var mono = WavFile.Read(path, out rate);
            File.Delete(path);
            var wav = AudioClip.Create(name, mono.Length, 1, rate, false);
            wav.SetData(mono, 0);
            return wav;
        }
    }
}
