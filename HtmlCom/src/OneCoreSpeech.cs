using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Windows.Foundation;
using Windows.Media.Playback;
using Windows.Media.SpeechSynthesis;


/// <summary>
/// Speaks text through the Windows Runtime synthesizer and a MediaPlayer. Each instance plays one
/// utterance at a time. A new Speak or SpeakAsync cancels the previous one before it starts.
/// </summary>
internal sealed class OneCoreSpeech : IDisposable
{
    public event EventHandler SpeakCompleted;
    public event EventHandler<Exception> SpeakFailed;

    static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OneCoreSpeech.log");
    const string OneCoreTokensKey = @"SOFTWARE\Microsoft\Speech_OneCore\Voices\Tokens";

    const int MaxRetries = 2;         // extra attempts after a failure, each with the engine restarted
    const int FirstChunkChars = 300;  // short first chunk - spoken while the second one synthesizes
    const int ChunkChars = 2000;      // later chunks are longer, to cut down on pauses between them
    const int StallCheckMs = 3000;    // how often playback progress is checked
    const int StallChecks = 5;        // 5 * 3 s = 15 s with no progress = give up

    private SpeechSynthesizer _synth = new SpeechSynthesizer();
    private MediaPlayer _player;     // recreated whenever the engine is restarted
    private readonly SemaphoreSlim _playGate = new SemaphoreSlim(1, 1);  // one engine, one utterance
    private readonly SynchronizationContext _ui;
    private readonly object _lock = new object();
    private CancellationTokenSource _cts;

    private int _rate;
    private int _volume = 100;

    public OneCoreSpeech()
    {
        // Captured so that SpeakCompleted and SpeakFailed are raised on the creating thread. When
        // there is no context, handlers run on whichever thread finishes the speech.
        _ui = SynchronizationContext.Current;
        // The MediaPlayer is created on first playback.
    }

    // ---------- Voice selection ----------

    public static VoiceInformation[] InstalledVoices
    {
        get
        {
            VoiceInformation[] voices = SpeechSynthesizer.AllVoices.ToArray();
            HashSet<string> tokenNames = GetRegisteredTokenNames();
            if (tokenNames == null) return voices;  // could not read registry; do not hide anything

            HashSet<string> tokenKeys = new HashSet<string>(
                tokenNames.Select(TokenKey), StringComparer.OrdinalIgnoreCase);
            // A voice is kept only when the last segment of its Id matches a registered token
            // name, ignoring case and trailing 'M's. AllVoices entries with no token under the
            // OneCore key are dropped.
            return voices.Where(v => tokenKeys.Contains(TokenKey(TokenName(v.Id)))).ToArray();
        }
    }

    /// <summary>
    /// Names of the voice tokens registered for OneCore speech in the 64-bit registry view,
    /// or null when they can not be read.
    /// </summary>
    private static HashSet<string> GetRegisteredTokenNames()
    {
        try
        {
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey tokens = machine.OpenSubKey(OneCoreTokensKey))
            {
                if (tokens == null) return null;  // no OneCore voices installed
                return new HashSet<string>(tokens.GetSubKeyNames(), StringComparer.OrdinalIgnoreCase);
            }
        }
        catch
        {
            return null;
        }
    }

    private static string TokenName(string id)
    {
        // Everything after the last backslash. An Id with no backslash is returned whole, because
        // LastIndexOf gives -1.
        return string.IsNullOrEmpty(id) ? "" : id.Substring(id.LastIndexOf('\\') + 1);
    }

    /// <summary>
    /// Common key for registry token names and VoiceInformation.Id: trailing 'M' characters are trimmed.
    /// </summary>
    private static string TokenKey(string token)
    {
        // Only the end is trimmed, so an 'M' inside the name is kept. Null becomes empty.
        return (token ?? "").TrimEnd('M', 'm');
    }

    // Expose current voice name for TTS.Voice getter
    public string CurrentVoiceName
    {
        get { return _synth.Voice != null ? _synth.Voice.DisplayName : null; }
    }

    // Select a voice by display name, e.g. "Microsoft Aria Online (Natural) - English (United States)"
    public bool SelectVoice(string name)
    {
        // After " Desktop" is removed anywhere in the name, matching is exact apart from case, so
        // a partial name finds nothing.
        string wanted = NormalizeName(name);
        // InstalledVoices reads AllVoices and the registry again on every call.
        var voice = InstalledVoices.FirstOrDefault(v =>
            string.Equals(v.DisplayName, wanted, StringComparison.OrdinalIgnoreCase));
        if (voice == null) return false;
        _synth.Voice = voice;
        return true;
    }

    // Select first installed voice whose Language matches, e.g. "en-US"
    public bool SelectVoiceByCulture(string culture)
    {
        // When several voices share a language, the first one in InstalledVoices order wins.
        var voice = InstalledVoices.FirstOrDefault(v =>
            string.Equals(v.Language, culture, StringComparison.OrdinalIgnoreCase));
        if (voice == null) return false;
        _synth.Voice = voice;
        return true;
    }

    // Select first installed voice whose Language and Gender match
    public bool SelectVoiceByCultureAndGender(string culture, Windows.Media.SpeechSynthesis.VoiceGender gender)
    {
        var voice = InstalledVoices.FirstOrDefault(v =>
            string.Equals(v.Language, culture, StringComparison.OrdinalIgnoreCase) &&
            v.Gender == gender);
        if (voice == null) return false;
        _synth.Voice = voice;
        return true;
    }

    public bool SelectVoiceByCultureAndGender(string culture, string gender)
    {
        Windows.Media.SpeechSynthesis.VoiceGender g;
        // Names are parsed ignoring case. Enum.TryParse also accepts a numeric string.
        if (!Enum.TryParse<Windows.Media.SpeechSynthesis.VoiceGender>(gender, ignoreCase: true, out g)) return false;
        return SelectVoiceByCultureAndGender(culture, g);
    }

    // Accept "Name", "Microsoft Aria Desktop", etc. Strip a trailing " Desktop".
    private static string NormalizeName(string name)
    {
        return (name ?? "").Replace(" Desktop", "").Trim();
    }

    // ---------- Rate / volume ----------

    public int Rate
    {
        get { return _rate; }
        set
        {
            // Out-of-range values are clamped, not rejected, so the getter can return something
            // other than what was set.
            _rate = Math.Max(-10, Math.Min(10, value));
            // OneCore rate is a multiplier (1.0 = default). Map -10..10 → 0.5..3.0
            double speakingRate = Math.Pow(3.0, _rate / 10.0);  // -10→0.33, 10→3.0
            _synth.Options.SpeakingRate = Math.Max(0.5, Math.Min(6.0, speakingRate));
        }
    }

    public int Volume
    {
        get { return _volume; }
        set
        {
            _volume = Math.Max(0, Math.Min(100, value));
            // For example, 75 gives 0.75.
            _synth.Options.AudioVolume = _volume / 100.0;  // 0..1
        }
    }

    public string LastError { get; private set; }

    private void Report(string what, Exception ex)
    {
        try
        {
            // LastError holds only the latest failure. The full exception with its stack trace
            // goes to the file.
            LastError = string.Format("{0:G}  {1}: {2}: {3}", DateTime.Now, what, ex.GetType().Name, ex.Message);
            FileInfo log = new FileInfo(LogPath);
            // Past 512 KB the whole log is deleted, not trimmed, and this entry starts a new file.
            if (log.Exists && log.Length > 512 * 1024) log.Delete();  // keep it from growing without bound
            File.AppendAllText(LogPath, string.Format("{0:G}  {1}{2}{3}{4}{5}",
                DateTime.Now, what, Environment.NewLine, ex, Environment.NewLine, Environment.NewLine));
        }
        catch
        {
            // A broken log file must never break speech itself.
        }
    }

    // ---------- Synchronous speak (blocks until done or cancelled) ----------

    public void Speak(string text)
    {
        // Stopping first means a running utterance ends even when the new text is blank.
        Stop();
        if (string.IsNullOrWhiteSpace(text)) return;

        var cts = new CancellationTokenSource();
        lock (_lock) { _cts = cts; }

        try
        {
            SpeakCoreAsync(text, cts.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
            // normal: Stop() was called
        }
        catch (Exception ex)
        {
            // An exception after Stop is a side effect of the stop. It is swallowed, not logged or
            // rethrown.
            if (cts.IsCancellationRequested) return;
            Report("Speak failed", ex);
            throw;
        }
    }

    // ---------- Async speak (fire-and-forget) ----------

    public void SpeakAsync(string text)
    {
        Stop();
        // Blank text still raises SpeakCompleted, so a caller waiting for the event is not left
        // hanging.
        if (string.IsNullOrWhiteSpace(text)) { RaiseCompleted(); return; }

        var cts = new CancellationTokenSource();
        lock (_lock) { _cts = cts; }

        Task.Run(async () =>
        {
            try
            {
                await SpeakCoreAsync(text, cts.Token).ConfigureAwait(false);
                // A stop that lands after the last chunk finished still suppresses SpeakCompleted.
                if (!cts.IsCancellationRequested) RaiseCompleted();
            }
            catch (OperationCanceledException)
            {
                // cancelled: deliberately silent, nothing to report
            }
            catch (Exception ex)
            {
                if (cts.IsCancellationRequested) return;
                Report("SpeakAsync failed", ex);
                // Reached only after SpeakCoreAsync has used up its retries.
                Post(delegate { if (SpeakFailed != null) SpeakFailed(this, ex); });
            }
        });
    }

    // ---------- Stop current play ----------

    public bool Stop()
    {
        CancellationTokenSource old;
        // Swapping under the lock means each source is cancelled by one caller only.
        lock (_lock) { old = _cts; _cts = null; }
        try { if (old != null) old.Cancel(); }
        catch (ObjectDisposedException) { /* already disposed;
                                                 safe to ignore */ }
        return old != null;
    }

    // Speaks the text as a chain: while one chunk is playing, the next one is already synthesizing.
    // A failure restarts the speech engine and continues with the failed chunk, up to MaxRetries times.
    private async Task SpeakCoreAsync(string text, CancellationToken ct)
    {
        List<string> chunks = SplitIntoChunks(text);
        int i = 0;
        // Counts failures across the whole text, not per chunk, so an utterance gets at most
        // MaxRetries engine restarts.
        int retries = 0;
        // After a restart this loop runs again with i still on the failed chunk. Chunks already
        // played are not repeated.
        while (i < chunks.Count)
        {
            Task<Windows.Media.SpeechSynthesis.SpeechSynthesisStream> next = null;
            try
            {
                next = SynthesizeAsync(chunks[i], ct);

                while (i < chunks.Count)
                {
                    Windows.Media.SpeechSynthesis.SpeechSynthesisStream stream =
                        await next.ConfigureAwait(false);

                    // Synthesize the following chunk before playback blocks on this one.
                    next = i + 1 < chunks.Count ? SynthesizeAsync(chunks[i + 1], ct) : null;

                    using (stream)
                    {
                        // A stop during synthesis must not start one more chunk.
                        ct.ThrowIfCancellationRequested();
                        await PlayAsync(stream, ct).ConfigureAwait(false);
                    }
                    // i advances only after a chunk has fully played, so a retry replays the
                    // failed chunk from its start.
                    i++;
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException) && !ct.IsCancellationRequested && retries < MaxRetries)
            {
                retries++;
                DisposeWhenDone(next);  // it may still be running
                Report(string.Format("Speech failed on chunk {0} of {1}; restarting the speech engine and retrying",
                    i + 1, chunks.Count), ex);
                // The reset waits on _playGate, so it cannot replace the player while PlayAsync is
                // still using it.
                await ResetEngineAsync().ConfigureAwait(false);
            }
            catch
            {
                // Reached on cancellation or when retries are used up. The pending synthesis is
                // cleaned up before the exception leaves.
                DisposeWhenDone(next);
                throw;
            }
            next = null;
        }
    }

    // The synthesis can still be running after cancellation nobody waits for it. Its stream is
    // disposed once it finishes, so cancellation does not leak one stream per Stop().
    private Task<Windows.Media.SpeechSynthesis.SpeechSynthesisStream> SynthesizeAsync(string chunk, CancellationToken ct)
    {
        return _synth.SynthesizeTextToStreamAsync(chunk).AsTask(ct);
    }

    private static void DisposeWhenDone(Task<Windows.Media.SpeechSynthesis.SpeechSynthesisStream> pending)
    {
        if (pending == null) return;
        pending.ContinueWith(t =>
        {
            // Result is read only after RanToCompletion, so a faulted or cancelled synthesis never
            // throws here.
            if (t.Status == TaskStatus.RanToCompletion) { try { t.Result.Dispose(); } catch { } }
            else { var ignored = t.Exception; }  // consumed, so it is never reported as unobserved
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Replaces the speech engine and the player. Used to recover from a wedged engine.
    /// The voice, rate and volume are kept.
    /// </summary>
    private async Task ResetEngineAsync()
    {
        await _playGate.WaitAsync().ConfigureAwait(false);
        try
        {
            try { if (_player != null) _player.Dispose(); } catch { }
            _player = null;

            SpeechSynthesizer old = _synth;
            VoiceInformation voice = null;
            // Reading Voice from a broken engine can throw. The new engine then keeps its default
            // voice.
            try { voice = old.Voice; } catch { }

            SpeechSynthesizer fresh = new SpeechSynthesizer();
            try { if (voice != null) fresh.Voice = voice; }
            catch { }  // the voice may be what just vanished; playback then uses the default voice
            _synth = fresh;
            // Going through the setters copies rate and volume onto the new synthesizer's options.
            Rate = _rate;
            Volume = _volume;

            // The old engine is disposed only after _synth refers to the new one.
            try { old.Dispose(); } catch { }
        }
        finally
        {
            _playGate.Release();
        }
    }

    private static List<string> SplitIntoChunks(string text)
    {
        var chunks = new List<string>();
        int start = 0;
        int limit = FirstChunkChars;
        while (start < text.Length)
        {
            // end is a length counted from start, not an index.
            int end = text.Length - start;
            if (end > limit)
            {
                // Prefer a sentence break, then a clause break, then a space.
                end = LastBreak(text, start, limit, ".!?…") ?? LastBreak(text, start, limit, "\n;:")
                      ?? LastBreak(text, start, limit, " \t") ?? limit;
            }
            // Trim drops the whitespace around breaks and whitespace-only chunks are skipped.
            // start still advances by the full end, so no text is read twice.
            string chunk = text.Substring(start, end).Trim();
            if (chunk.Length > 0) chunks.Add(chunk);
            start += end;
            limit = ChunkChars;
        }
        return chunks;
    }

    // Returns the number of characters (starting from start) up to and including the last
    // breakChars character found after the first third of the limit, or null when there is none.
    private static int? LastBreak(string text, int start, int limit, string breakChars)
    {
        // With limit 300 the scan covers offsets 299 down to 100, so a chunk cut at a break has at
        // least 101 characters. With 2000 it has at least 667.
        int earliest = start + limit / 3;  // do not cut a chunk too short just to find a break
        for (int i = start + limit - 1; i >= earliest; i--)
        {
            if (breakChars.IndexOf(text[i]) < 0) continue;
            // "3.14" and "end.txt" are not sentence breaks.
            if (".!?…".IndexOf(text[i]) >= 0 && i + 1 < text.Length && !char.IsWhiteSpace(text[i + 1])) continue;
            return i - start + 1;
        }
        return null;
    }

    private async Task PlayAsync(Windows.Media.SpeechSynthesis.SpeechSynthesisStream stream, CancellationToken ct)
    {
        await _playGate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_player == null) _player = new MediaPlayer();
            MediaPlayer player = _player;  // a reset could replace this while it plays
            var done = new TaskCompletionSource<bool>();

            // Ended, failed and cancelled can race. TrySet lets the first one win and ignores the
            // rest.
            TypedEventHandler<MediaPlayer, object> onEnd = delegate { done.TrySetResult(true); };
            TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> onFail =
                (s, e) => done.TrySetException(new InvalidOperationException(string.Format(
                    "Playback failed ({0}): {1}", e.Error, e.ErrorMessage)));

            player.MediaEnded += onEnd;
            player.MediaFailed += onFail;

            // Cancel wakes us up instead of leaving speech running while the caller has already stopped.
            CancellationTokenRegistration registration = ct.Register(() => done.TrySetCanceled());
            try
            {
                player.Source = Windows.Media.Core.MediaSource.CreateFromStream(stream, stream.ContentType);
                player.Play();

                await WaitForPlaybackAsync(player, done.Task);
            }
            finally
            {
                // Handlers are removed so that a later play on the same player cannot complete
                // this finished task.
                registration.Dispose();
                player.MediaEnded -= onEnd;
                player.MediaFailed -= onFail;
                try { player.Source = null; } catch { }  // release the stream so it can be disposed
            }
        }
        finally
        {
            _playGate.Release();
        }
    }

    /// <summary>
    /// Waits until playback ends. A short stall is normal: the next chunk is still being
    /// synthesized. A long one is not, and must not leave the caller waiting forever.
    /// </summary>
    private static async Task WaitForPlaybackAsync(MediaPlayer player, Task done)
    {
        // MinValue makes the first position that is read count as progress.
        TimeSpan last = TimeSpan.MinValue;
        int stalled = 0;
        while (true)
        {
            if (await Task.WhenAny(done, Task.Delay(StallCheckMs)).ConfigureAwait(false) == done)
            {
                // Awaiting done again rethrows its playback failure or cancellation.
                await done.ConfigureAwait(false);
                return;
            }
            TimeSpan now = last;
            try { now = player.PlaybackSession.Position; }
            catch { }                          // progress cannot be read: treat it as a stall
            // Any change in position resets the count. Only 5 checks in a row without movement,
            // about 15 s, end in a TimeoutException, which SpeakCoreAsync treats as a failure to
            // retry.
            if (now != last) { last = now; stalled = 0; }
            else if (++stalled >= StallChecks) break;
        }
        throw new TimeoutException(string.Format(
            "Playback stalled at {0} for {1} seconds.", last, StallChecks * StallCheckMs / 1000));
    }

    private void RaiseCompleted()
    {
        Post(delegate { if (SpeakCompleted != null) SpeakCompleted(this, EventArgs.Empty); });
    }

    private void Post(Action action)
    {
        if (_ui != null)
        {
            _ui.Post(delegate
            {
                // A throwing handler must not break the UI message loop.
                try { action(); } catch { /* ignore */ }
            }, null);
        }
        else
        {
            // Without a context, handlers run synchronously. For SpeakAsync that is a thread-pool
            // thread.
            try { action(); } catch { }
        }
    }

    // ---------- IDisposable ----------

    public void Dispose()
    {
        // Cancels the running utterance but does not wait for it to finish before the engine is
        // disposed.
        Stop();
        try { if (_player != null) _player.Dispose(); } catch { }
        try { _synth.Dispose(); } catch { }
    }
}
