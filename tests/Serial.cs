// The tests share UDP ports on 127.0.0.1 (5000 for NetLib, the client's local server and the web
// service's game server) and the engine stand-in's static state, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
