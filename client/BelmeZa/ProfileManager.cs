using System;
using System.Collections.Generic;
using System.IO;
using BelmeZa.Logging;
using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// Persists registered data blocks, one file per name under Application.persistentDataPath. A file
    /// holds the registered version, then what the save callback writes; the load callback gets the
    /// version read back. A file written by a newer version, or one that cannot be read, is replaced
    /// by the reset callback's state.
    /// </summary>
    public class ProfileManager
    {
        class Entry
        {
            public Action<BinaryReader, int> m_Load;
            public Action<BinaryWriter> m_Save;
            public Action m_Reset;
            public int m_Version;
        }

        static TaggedLogger m_Logger = TaggedLogger.Get(typeof(ProfileManager).ToString());
        static ProfileManager s_Instance;

        readonly Dictionary<string, Entry> m_Entries = new Dictionary<string, Entry>();

        /// <summary>
        /// Created on first use, without any engine object.
        /// </summary>
        public static ProfileManager InstanceQuick
        {
            get { return s_Instance ?? (s_Instance = new ProfileManager()); }
        }

        /// <summary>
        /// Registers (or replaces) the callbacks of aName. With aLoadNow the file is read at once.
        /// aSilent, here and below, keeps the outcome out of the log.
        /// </summary>
        public void Register(string aName, Action<BinaryReader, int> aLoad, Action<BinaryWriter> aSave, Action aReset, int aVersion, bool aLoadNow, bool aSilent)
        {
            m_Entries[aName] = new Entry { m_Load = aLoad, m_Save = aSave, m_Reset = aReset, m_Version = aVersion };

            if (aLoadNow)
            {
                LoadDataFromFile(aName, aSilent);
            }
        }

        public void Unregister(string aName, bool aSilent)
        {
            if (!m_Entries.Remove(aName) && !aSilent)
            {
                m_Logger.LogWarning("Unregister - nothing registered as " + aName);
            }
        }

        /// <summary>
        /// Returns false when aName is not registered or has no file yet: the registered data keeps
        /// its current values then.
        /// </summary>
        public bool LoadDataFromFile(string aName, bool aSilent)
        {
            Entry entry;
            string path = GetPath(aName);
            if (!m_Entries.TryGetValue(aName, out entry) || !File.Exists(path))
            {
                if (!aSilent)
                {
                    m_Logger.Log("LoadDataFromFile - nothing to load for " + aName);
                }
                return false;
            }

            try
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    int version = reader.ReadInt32();
                    if (version > entry.m_Version)
                    {
                        throw new InvalidDataException("version " + version + " is newer than " + entry.m_Version);
                    }
                    entry.m_Load(reader, version);
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException)
            {
                m_Logger.LogWarning("LoadDataFromFile - " + aName + " reset: " + e.Message);
                entry.m_Reset();
                return false;
            }

            if (!aSilent)
            {
                m_Logger.Log("LoadDataFromFile - " + aName + " loaded");
            }
            return true;
        }

        public bool SaveDataToFile(string aName, bool aSilent)
        {
            Entry entry;
            if (!m_Entries.TryGetValue(aName, out entry))
            {
                m_Logger.LogWarning("SaveDataToFile - nothing registered as " + aName);
                return false;
            }

            Directory.CreateDirectory(Application.persistentDataPath);
            using (var writer = new BinaryWriter(File.Create(GetPath(aName))))
            {
                writer.Write(entry.m_Version);
                entry.m_Save(writer);
            }

            if (!aSilent)
            {
                m_Logger.Log("SaveDataToFile - " + aName + " saved");
            }
            return true;
        }

        static string GetPath(string aName)
        {
            return Path.Combine(Application.persistentDataPath, aName);
        }
    }
}
