// Stand-in for Google Play services (Xamarin.GooglePlayServices): Tasks; Nearby Connections, a small
// working replacement between the phones of this process; and AdMob, a plain stand-in that only
// shows placeholders (no ad service is rebuilt). Written from the app's calls.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Tasks;
using Android.Runtime;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    /// <summary>Completes on the clock: success, or the failure it was made with.</summary>
    public class Task : Java.Lang.Object
    {
        readonly List<IOnSuccessListener> _successListeners = new List<IOnSuccessListener>();
        readonly List<IOnFailureListener> _failureListeners = new List<IOnFailureListener>();

        internal Task(Java.Lang.Exception failure) => Clock.Post(0, () =>
        {
            if (failure == null)
                _successListeners.ForEach(l => l.OnSuccess(null));
            else
                _failureListeners.ForEach(l => l.OnFailure(failure));
        });

        /// <summary>
        /// A listener added after the posted completion has run is never called in this stub,
        /// unlike a Play services Task, which also calls listeners added after it completes.
        /// </summary>
        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            _successListeners.Add(listener);
            return this;
        }

        public Task AddOnFailureListener(IOnFailureListener listener)
        {
            _failureListeners.Add(listener);
            return this;
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public class Statuses : Java.Lang.Object
    {
        internal Statuses(int statusCode) => StatusCode = statusCode;

        public int StatusCode { get; }

        public string StatusMessage => StatusCode switch
        {
            0 => "SUCCESS",
            8004 => "STATUS_CONNECTION_REJECTED",
            _ => "ERROR"
        };
    }
}

namespace Android.Gms.Nearby
{
    public static class NearbyClass
    {
        public static Connection.ConnectionsClient GetConnectionsClient(Context context) => context.Phone.Nearby;
    }
}

namespace Android.Gms.Nearby.Connection
{
    /// <summary>
    /// A phone's Nearby client. Every callback is posted on the clock. As on Nearby, both ends of a
    /// payload get OnPayloadTransferUpdate: the receiver after OnPayloadReceived, and the sender.
    /// </summary>
    public class ConnectionsClient : Java.Lang.Object
    {
        internal static readonly List<ConnectionsClient> All = new List<ConnectionsClient>();
        readonly string _endpointId;
        readonly Dictionary<string, Link> _links = new Dictionary<string, Link>();
        readonly HashSet<string> _found = new HashSet<string>();
        string _name;
        string _advertisedService;
        ConnectionLifecycleCallback _advertisingCallback;
        string _discoveredService;
        EndpointDiscoveryCallback _discoveryCallback;

        class Link
        {
            internal ConnectionLifecycleCallback Lifecycle;
            internal PayloadCallback Payload;
            internal bool Accepted;
            internal bool Connected;
        }

        internal ConnectionsClient(Phone phone) => _endpointId = "endpoint" + phone.Number;

        static void Post(System.Action action) => Clock.Post(0, action);

        ConnectionsClient Peer(string endpointId) => All.FirstOrDefault(c => c._endpointId == endpointId);

        /// <summary>Tells every discovering client which advertisers it finds or lost.</summary>
        static void Refresh()
        {
            foreach (ConnectionsClient client in All.Where(c => c._discoveredService != null))
            {
                var callback = client._discoveryCallback;
                foreach (ConnectionsClient found in All.Where(a => a != client && a._advertisedService == client._discoveredService))
                {
                    if (client._found.Add(found._endpointId))
                        Post(() => callback.OnEndpointFound(found._endpointId, new DiscoveredEndpointInfo(found._name)));
                }
                foreach (string lost in client._found.Where(id => client.Peer(id)._advertisedService != client._discoveredService).ToList())
                {
                    client._found.Remove(lost);
                    Post(() => callback.OnEndpointLost(lost));
                }
            }
        }

        public Task StartAdvertising(string name, string serviceId, ConnectionLifecycleCallback callback, AdvertisingOptions options)
        {
            if (_advertisedService != null)
                return new Task(new Java.Lang.Exception("8001: STATUS_ALREADY_ADVERTISING"));
            All.Remove(this);
            All.Add(this);
            (_name, _advertisedService, _advertisingCallback) = (name, serviceId, callback);
            Refresh();
            return new Task(null);
        }

        public Task StartDiscovery(string serviceId, EndpointDiscoveryCallback callback, DiscoveryOptions options)
        {
            if (_discoveredService != null)
                return new Task(new Java.Lang.Exception("8002: STATUS_ALREADY_DISCOVERING"));
            All.Remove(this);
            All.Add(this);
            (_discoveredService, _discoveryCallback) = (serviceId, callback);
            Refresh();
            return new Task(null);
        }

        public void StopAdvertising()
        {
            _advertisedService = null;
            Refresh();
        }

        public void StopDiscovery()
        {
            _discoveredService = null;
            _found.Clear();
        }

        public Task RequestConnection(string name, string endpointId, ConnectionLifecycleCallback callback)
        {
            ConnectionsClient peer = Peer(endpointId);
            if (peer?._advertisedService == null)
                return new Task(new Java.Lang.Exception("8011: STATUS_ENDPOINT_UNKNOWN"));
            _links[endpointId] = new Link { Lifecycle = callback };
            var peerCallback = peer._advertisingCallback;
            peer._links[_endpointId] = new Link { Lifecycle = peerCallback };
            string peerName = peer._name;
            Post(() => callback.OnConnectionInitiated(endpointId, new ConnectionInfo(peerName)));
            Post(() => peerCallback.OnConnectionInitiated(_endpointId, new ConnectionInfo(name)));
            return new Task(null);
        }

        public void AcceptConnection(string endpointId, PayloadCallback callback)
        {
            Link link = _links[endpointId], back = Peer(endpointId)._links[_endpointId];
            link.Payload = callback;
            link.Accepted = true;
            if (back.Accepted)
            {
                link.Connected = back.Connected = true;
                Post(() => link.Lifecycle.OnConnectionResult(endpointId, new ConnectionResolution(0)));
                Post(() => back.Lifecycle.OnConnectionResult(_endpointId, new ConnectionResolution(0)));
            }
        }

        public void RejectConnection(string endpointId)
        {
            Link link = _links[endpointId], back = Peer(endpointId)._links[_endpointId];
            _links.Remove(endpointId);
            Peer(endpointId)._links.Remove(_endpointId);
            Post(() => link.Lifecycle.OnConnectionResult(endpointId, new ConnectionResolution(8004)));
            Post(() => back.Lifecycle.OnConnectionResult(_endpointId, new ConnectionResolution(8004)));
        }

        public void SendPayload(string endpointId, Payload payload)
        {
            Link link = endpointId == null ? null : _links.GetValueOrDefault(endpointId);
            if (link?.Connected == true)
            {
                Link back = Peer(endpointId)._links[_endpointId];
                Post(() => back.Payload.OnPayloadReceived(_endpointId, payload));
                Post(() => back.Payload.OnPayloadTransferUpdate(_endpointId, new PayloadTransferUpdate(PayloadTransferUpdate.Status.Success)));
                Post(() => link.Payload.OnPayloadTransferUpdate(endpointId, new PayloadTransferUpdate(PayloadTransferUpdate.Status.Success)));
            }
            else if (link?.Payload != null)
                Post(() => link.Payload.OnPayloadTransferUpdate(endpointId, new PayloadTransferUpdate(PayloadTransferUpdate.Status.Failure)));
        }

        public void DisconnectFromEndpoint(string endpointId)
        {
            if (endpointId == null || !_links.Remove(endpointId, out Link link))
                return;
            ConnectionsClient peer = Peer(endpointId);
            if (peer._links.Remove(_endpointId, out Link back) && link.Connected)
                Post(() => back.Lifecycle.OnDisconnected(_endpointId));
        }

        public void StopAllEndpoints()
        {
            foreach (string endpointId in _links.Keys.ToList())
                DisconnectFromEndpoint(endpointId);
        }
    }

    public class Payload : Java.Lang.Object
    {
        readonly byte[] _bytes;

        Payload(byte[] bytes) => _bytes = bytes;

        public static Payload FromBytes(byte[] bytes) => new Payload(bytes);

        public byte[] AsBytes() => _bytes;
    }

    public class PayloadTransferUpdate : Java.Lang.Object
    {
        internal PayloadTransferUpdate(int transferStatus) => TransferStatus = transferStatus;

        public int TransferStatus { get; }

        public static class Status
        {
            public const int Success = 1;
            public const int Failure = 2;
            public const int Canceled = 4;
        }
    }

    public abstract class PayloadCallback : Java.Lang.Object
    {
        public abstract void OnPayloadReceived(string endpointId, Payload payload);

        public abstract void OnPayloadTransferUpdate(string endpointId, PayloadTransferUpdate update);
    }

    public abstract class EndpointDiscoveryCallback : Java.Lang.Object
    {
        public abstract void OnEndpointFound(string endpointId, DiscoveredEndpointInfo info);

        public abstract void OnEndpointLost(string endpointId);
    }

    public abstract class ConnectionLifecycleCallback : Java.Lang.Object
    {
        public abstract void OnConnectionInitiated(string endpointId, ConnectionInfo connectionInfo);

        public abstract void OnConnectionResult(string endpointId, ConnectionResolution resolution);

        public abstract void OnDisconnected(string endpointId);
    }

    public class DiscoveredEndpointInfo : Java.Lang.Object
    {
        internal DiscoveredEndpointInfo(string endpointName) => EndpointName = endpointName;

        public string EndpointName { get; }
    }

    public class ConnectionInfo : Java.Lang.Object
    {
        internal ConnectionInfo(string endpointName) => EndpointName = endpointName;

        public string EndpointName { get; }
    }

    public class ConnectionResolution : Java.Lang.Object
    {
        internal ConnectionResolution(int statusCode) => Status = new Statuses(statusCode);

        public Statuses Status { get; }
    }

    public enum Strategy
    {
        P2pCluster
    }

    public class AdvertisingOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The strategy is ignored in this stub, so any advertiser and discoverer with the same
            /// service id find each other, unlike Nearby, where their strategies must also match.
            /// </summary>
            public Builder SetStrategy(Strategy strategy) => this;

            public AdvertisingOptions Build() => new AdvertisingOptions();
        }
    }

    public class DiscoveryOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetStrategy(Strategy strategy) => this;

            public DiscoveryOptions Build() => new DiscoveryOptions();
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    /// <summary>A banner placeholder: shows [ad] once loaded.</summary>
    public class AdView : Views.ViewGroup
    {
        internal bool Loaded;

        internal AdView(Context context) : base(context)
        {
        }

        public void LoadAd(AdRequest adRequest) => Loaded = true;
    }

    /// <summary>A placeholder: loaded as soon as asked, Show puts [interstitial ad] on the screen.</summary>
    public class InterstitialAd : Java.Lang.Object
    {
        readonly Context _context;

        public InterstitialAd(Context context) => _context = context;

        public string AdUnitId { get; set; }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// The ad is loaded at once with or without an AdUnitId in this stub, unlike AdMob, which
        /// loads in the background and rejects loading before the ad unit id is set.
        /// </summary>
        public void LoadAd(AdRequest request) => IsLoaded = true;

        public void Show() => _context.Phone.Shown.Add("[interstitial ad]");
    }
}
