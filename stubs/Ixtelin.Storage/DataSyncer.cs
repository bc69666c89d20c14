// Stand-in for the vendor's settings sync client (Ixtelin.Storage): the times a sync request
// compares and the choices the sync dialog answers with.
using System;

namespace Ixtelin.Storage
{
    public enum DataSyncAction { SyncFromServer, SyncFromLocal, Dismissed }

    public class DataSyncer
    {
        public DateTime LastLocalTime { get; set; }
        public DateTime LastServerTime { get; set; }
    }
}
