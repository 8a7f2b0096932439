// Stand-in for the Vivox voice SDK (VivoxUnity), used by the client's VoiceChatManager. The voice service can't be
// reached from here: a login or a channel connect moves to its "-ing" state and, on a later Client.RunOnce, falls
// back to logged out / disconnected; EndLogin and EndConnect then throw. Muting and volume are kept locally.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace VivoxUnity
{
    public enum LoginState { LoggedOut, LoggingIn, LoggedIn, LoggingOut }

    public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }

    public enum TransmitPolicy { Speech }

    public enum vx_log_level { log_error = 0, log_warning = 1, log_info = 2, log_debug = 3 }

    // Receives the SDK's log lines; the client overrides it to forward them to its own log.
    public class VivoxDebug
    {
        public virtual void DebugMessage(object message, vx_log_level severity = vx_log_level.log_debug)
        {
            Console.WriteLine(message);
        }
    }

    // A named account or channel within an issuer and a domain.
    public abstract class VivoxId
    {
        protected VivoxId(string issuer, string name, string domain)
        {
            Issuer = issuer;
            Name = name;
            Domain = domain;
        }

        public string Issuer { get; }
        public string Name { get; }
        public string Domain { get; }

        public override bool Equals(object obj) => obj is VivoxId other && other.GetType() == GetType() && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(VivoxId a, VivoxId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(VivoxId a, VivoxId b) => !(a == b);
    }

    public class AccountId : VivoxId
    {
        public AccountId(string issuer, string name, string domain) : base(issuer, name, domain) { }

        public override string ToString() => $"sip:.{Issuer}.{Name}.@{Domain}";
    }

    public class ChannelId : VivoxId
    {
        public ChannelId(string issuer, string name, string domain) : base(issuer, name, domain) { }

        public override string ToString() => $"sip:confctl-g-{Issuer}.{Name}@{Domain}";
    }

    public class KeyEventArg<TK> : EventArgs
    {
        public KeyEventArg(TK key) { Key = key; }

        public TK Key { get; }
    }

    public class ValueEventArg<TK, TV> : KeyEventArg<TK>
    {
        public ValueEventArg(TK key, TV value, string propertyName) : base(key)
        {
            Value = value;
            PropertyName = propertyName;
        }

        public TV Value { get; }
        public string PropertyName { get; }
    }

    // A keyed collection that enumerates its values and tells of added, removed and changed entries.
    public interface IReadOnlyDictionary<TK, TV> : IEnumerable<TV>
    {
        TV this[TK key] { get; }
        event EventHandler<KeyEventArg<TK>> AfterKeyAdded;
        event EventHandler<KeyEventArg<TK>> BeforeKeyRemoved;
        event EventHandler<ValueEventArg<TK, TV>> AfterValueUpdated;
    }

    public interface IParticipant
    {
        AccountId Account { get; }
        bool LocalMute { get; set; }
        bool SpeechDetected { get; }
    }

    public interface IAudioDevices : INotifyPropertyChanged
    {
        bool Muted { get; set; }
        int VolumeAdjustment { get; set; }
    }

    public interface IChannelSession : INotifyPropertyChanged
    {
        ChannelId Channel { get; }
        ChannelId Key { get; }
        ConnectionState AudioState { get; }
        ConnectionState TextState { get; }
        IReadOnlyDictionary<string, IParticipant> Participants { get; }
        IAsyncResult BeginConnect(bool connectAudio, bool connectText, TransmitPolicy switchTransmission, string accessToken, AsyncCallback callback);
        void EndConnect(IAsyncResult result);
        void Disconnect();
    }

    public interface ILoginSession : INotifyPropertyChanged
    {
        LoginState State { get; }
        IAsyncResult BeginLogin(Uri server, string accessToken, AsyncCallback callback);
        void EndLogin(IAsyncResult result);
        void Logout();
        IChannelSession GetChannelSession(ChannelId channelId);
        void DeleteChannelSession(ChannelId channelId);
    }

    public class Client
    {
        // Work the SDK finishes on the caller's thread, in RunOnce.
        static readonly Queue<Action> pending = new Queue<Action>();
        readonly Dictionary<AccountId, LoginSession> sessions = new Dictionary<AccountId, LoginSession>();

        public IAudioDevices AudioInputDevices { get; } = new AudioDevices();
        public IAudioDevices AudioOutputDevices { get; } = new AudioDevices();

        /// <summary>
        /// Does nothing in this stub, while the SDK's Initialize sets up its native client; nothing
        /// else here depends on it having been called.
        /// </summary>
        public void Initialize()
        {
        }

        public void Uninitialize()
        {
            sessions.Clear();
        }

        public ILoginSession GetLoginSession(AccountId accountId)
        {
            if (!sessions.TryGetValue(accountId, out LoginSession session))
                sessions[accountId] = session = new LoginSession();
            return session;
        }

        public static void RunOnce()
        {
            int count = pending.Count;
            for (int i = 0; i < count; i++) pending.Dequeue()();
        }

        internal static void Later(Action action) => pending.Enqueue(action);
    }

    public class VivoxException : Exception
    {
        public VivoxException(string message) : base(message) { }
    }

    abstract class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    class AudioDevices : Notifier, IAudioDevices
    {
        bool muted;
        int volume;

        public bool Muted { get => muted; set => Set(ref muted, value); }
        public int VolumeAdjustment { get => volume; set => Set(ref volume, value); }
    }

    // The outcome of a request that could not reach the service.
    class FailedResult : IAsyncResult
    {
        public object AsyncState => null;
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously => false;
        public bool IsCompleted => true;
    }

    class LoginSession : Notifier, ILoginSession
    {
        readonly Dictionary<ChannelId, ChannelSession> channels = new Dictionary<ChannelId, ChannelSession>();
        LoginState state;

        public LoginState State { get => state; private set => Set(ref state, value); }

        /// <summary>
        /// server and accessToken are ignored here, where the SDK's login sends them to the voice
        /// service.
        /// </summary>
        public IAsyncResult BeginLogin(Uri server, string accessToken, AsyncCallback callback)
        {
            if (State != LoginState.LoggedOut) throw new InvalidOperationException("Login session is " + State);
            State = LoginState.LoggingIn;
            var result = new FailedResult();
            Client.Later(() =>
            {
                State = LoginState.LoggedOut;
                callback?.Invoke(result);
            });
            return result;
        }

        public void EndLogin(IAsyncResult result)
        {
            throw new VivoxException("The voice service can't be reached");
        }

        public void Logout()
        {
            foreach (ChannelSession channel in channels.Values) channel.Disconnect();
            State = LoginState.LoggedOut;
        }

        public IChannelSession GetChannelSession(ChannelId channelId)
        {
            if (!channels.TryGetValue(channelId, out ChannelSession session))
                channels[channelId] = session = new ChannelSession(channelId);
            return session;
        }

        public void DeleteChannelSession(ChannelId channelId)
        {
            channels.Remove(channelId);
        }
    }

    class ChannelSession : Notifier, IChannelSession
    {
        ConnectionState audioState, textState;

        public ChannelSession(ChannelId channel) { Channel = channel; }

        public ChannelId Channel { get; }
        public ChannelId Key => Channel;
        public ConnectionState AudioState { get => audioState; private set => Set(ref audioState, value); }
        public ConnectionState TextState { get => textState; private set => Set(ref textState, value); }
        public IReadOnlyDictionary<string, IParticipant> Participants { get; } = new Participants();

        /// <summary>
        /// accessToken and switchTransmission are ignored here, and a call with both connectAudio
        /// and connectText false still queues the fallback and the callback.
        /// </summary>
        public IAsyncResult BeginConnect(bool connectAudio, bool connectText, TransmitPolicy switchTransmission, string accessToken, AsyncCallback callback)
        {
            if (connectAudio) AudioState = ConnectionState.Connecting;
            if (connectText) TextState = ConnectionState.Connecting;
            var result = new FailedResult();
            Client.Later(() =>
            {
                Disconnect();
                callback?.Invoke(result);
            });
            return result;
        }

        public void EndConnect(IAsyncResult result)
        {
            throw new VivoxException("The voice service can't be reached");
        }

        public void Disconnect()
        {
            AudioState = ConnectionState.Disconnected;
            TextState = ConnectionState.Disconnected;
        }
    }

    // Nobody joins a channel that can't be reached: the participant list stays empty.
    class Participants : IReadOnlyDictionary<string, IParticipant>
    {
        readonly Dictionary<string, IParticipant> items = new Dictionary<string, IParticipant>();

        public IParticipant this[string key] => items[key];

        public event EventHandler<KeyEventArg<string>> AfterKeyAdded;
        public event EventHandler<KeyEventArg<string>> BeforeKeyRemoved;
        public event EventHandler<ValueEventArg<string, IParticipant>> AfterValueUpdated;

        public IEnumerator<IParticipant> GetEnumerator() => items.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
