// Stand-in for the host game's level editor records and their Level.bin save files (plain stand-in).
using System;
using System.Collections.Generic;
using System.IO;

namespace LevelEditor
{
    /// <summary>One placed piece, in game units (x across, y up).</summary>
    [Serializable]
    public class SaveableLevelObject
    {
        public string ObjectID;
        public float PositionX, PositionY, RotationX, RotationY, ScaleX, ScaleY;
        public bool HasMirrorObject;
        public int PropsSeed;
        public int NetworkID;
    }

    /// <summary>One weapon placed in the level.</summary>
    [Serializable]
    public class SaveableWeaponObject
    {
        public int WeaponID;
        public float PositionX, PositionY;
    }

    [Serializable]
    public struct SerializableVector2
    {
        public float X, Y;
    }

    /// <summary>A whole custom level.</summary>
    [Serializable]
    public class CustomLevel
    {
        public List<SaveableLevelObject> PlacedObjects = new List<SaveableLevelObject>();
        public List<SaveableWeaponObject> PlacedWeapons = new List<SaveableWeaponObject>();
        public float MapSize = 10f;
        public int Theme;
        public string Version = "";
        public SerializableVector2[] SpawnPoints = new SerializableVector2[0];
    }

    /// <summary>Saves and loads custom levels as plain binary files.</summary>
    public static class EditorLoadSave
    {
        const string Magic = "CustomLevel";
        const int Format = 1;

        /// <summary>Writes the level to path; false when it can't be written.</summary>
        public static bool SerializeLevel(string path, CustomLevel level)
        {
            try
            {
                using var w = new BinaryWriter(File.Create(path));
                w.Write(Magic);
                w.Write(Format);
                w.Write(level.Version ?? "");
                w.Write(level.MapSize);
                w.Write(level.Theme);
                var objects = level.PlacedObjects ?? new List<SaveableLevelObject>();
                w.Write(objects.Count);
                foreach (var o in objects)
                {
                    w.Write(o.ObjectID ?? "");
                    w.Write(o.PositionX); w.Write(o.PositionY);
                    w.Write(o.RotationX); w.Write(o.RotationY);
                    w.Write(o.ScaleX); w.Write(o.ScaleY);
                    w.Write(o.HasMirrorObject);
                    w.Write(o.PropsSeed);
                    w.Write(o.NetworkID);
                }
                var weapons = level.PlacedWeapons ?? new List<SaveableWeaponObject>();
                w.Write(weapons.Count);
                foreach (var o in weapons)
                {
                    w.Write(o.WeaponID);
                    w.Write(o.PositionX); w.Write(o.PositionY);
                }
                var spawns = level.SpawnPoints ?? new SerializableVector2[0];
                w.Write(spawns.Length);
                foreach (var p in spawns) { w.Write(p.X); w.Write(p.Y); }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>Reads a level written by SerializeLevel; null when the file is missing or not a level.</summary>
        public static CustomLevel DeserializeLevel(string path)
        {
            try
            {
                using var r = new BinaryReader(File.OpenRead(path));
                if (r.ReadString() != Magic || r.ReadInt32() != Format) return null;
                var level = new CustomLevel { Version = r.ReadString(), MapSize = r.ReadSingle(), Theme = r.ReadInt32() };
                for (int i = 0, n = r.ReadInt32(); i < n; i++)
                    level.PlacedObjects.Add(new SaveableLevelObject
                    {
                        ObjectID = r.ReadString(),
                        PositionX = r.ReadSingle(), PositionY = r.ReadSingle(),
                        RotationX = r.ReadSingle(), RotationY = r.ReadSingle(),
                        ScaleX = r.ReadSingle(), ScaleY = r.ReadSingle(),
                        HasMirrorObject = r.ReadBoolean(),
                        PropsSeed = r.ReadInt32(),
                        NetworkID = r.ReadInt32()
                    });
                for (int i = 0, n = r.ReadInt32(); i < n; i++)
                    level.PlacedWeapons.Add(new SaveableWeaponObject { WeaponID = r.ReadInt32(), PositionX = r.ReadSingle(), PositionY = r.ReadSingle() });
                level.SpawnPoints = new SerializableVector2[r.ReadInt32()];
                for (var i = 0; i < level.SpawnPoints.Length; i++)
                    level.SpawnPoints[i] = new SerializableVector2 { X = r.ReadSingle(), Y = r.ReadSingle() };
                return level;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is OverflowException)
            {
                return null;
            }
        }
    }
}
