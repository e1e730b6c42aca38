/*
 * Holds an event code and its own copy of an event's Hashtable, so later changes to the source
 * table do not reach it. Only keys and values are copied, not the objects they point to, and
 * Dispose empties the copy.
 */
using ExitGames.Client.Photon;
using System;

namespace SuperAsqr
{
    public class KMultiplayerEventData : IDisposable
    {
        public byte No
        {
            get;
            set;
        }

        public Hashtable Data
        {
            get;
            set;
        }

        public KMultiplayerEventData(byte no, Hashtable data)
        {
            this.No = no;
            this.Data = new Hashtable();
            foreach (System.Collections.DictionaryEntry entry in data)
            {
                this.Data.Add(entry.Key, entry.Value);
            }
        }

        public void Dispose()
        {
            this.Data.Clear();
        }
    }
}
