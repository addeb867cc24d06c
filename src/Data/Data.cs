/*
 * Holds shared game data: a serializable set of theme sprites, and a lazily created singleton
 * container. The container keeps the lab layout, one material database per lab machine keyed by
 * machine id, and the slot groups registered by each room.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Data
{
    [System.Serializable]
    public class Theme
    {
        public Sprite[] rowSlotSprites;
        public Sprite expandSprite;
        public Sprite backgroundSprite;
    }

    public class DataContainer
    {
        public Dictionary<int, MaterialDatabase> materialDatabases;
        public List<SlotContainerGroup> slotContainerGroups = new List<SlotContainerGroup>();

        public bool loaded {get; set;}
        public int materialDatabaseID {get; set;}

        public MaterialDatabase materialParam(int key)
        {
            // Throws KeyNotFoundException for a key never added, and NullReferenceException before
            // the first add, because the dictionary is created on that first add.
            return materialDatabases[key];
        }

        public void addMaterialParam(int labID, MaterialDatabase material)
        {
            if(materialDatabases == null)
            {
                materialDatabases = new Dictionary<int, MaterialDatabase>();
            }
            // Dictionary.Add throws if the same labID is added twice.
            materialDatabases.Add(labID, material);
        }

        public Lab labParam {get; set;}

        public int chapterID {get; set;}

        private static DataContainer data;

        public static DataContainer get()
        {
            if(data == null)
            {
                data = new DataContainer();
            }
            return data;
        }
    }
}
