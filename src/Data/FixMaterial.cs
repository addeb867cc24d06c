/*
 * Models the materials available to each lab machine. getMaterialNumber scans the array for a
 * material id and returns its count, and failTest fills a placeholder array with one entry per
 * machine index. A second, field-based shape of the same record, held in a dictionary keyed by
 * int, is declared alongside.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Data;

namespace Data
{
    public class MaterialDatabase : BaseData
    {
        public class LabMaterial : BaseData
        {
            [AutoConvert(null, true, true, true)]
            public int labMachineId { get; set; }

            [AutoConvert(null, true, true, true)]
            public int materialId { get; set; }

            [AutoConvert(null, true, true, true)]
            public string materialName { get; set; }

            /// <summary>
            /// Each new instance starts at 50 until a value is assigned.
            /// </summary>
            [AutoConvert(null, true, true, true)]
            public int materialNum { get; set; } = 50;//for test
        }

        [AutoConvert(null, true, true, true)]
        public LabMaterial[] labMaterials{ get; set; }

        public int getMaterialNumber(int materialID)
        {
            // A missing array and an unknown id both give 0; if ids repeat, the first match wins.
            if (this.labMaterials == null)
            {
                return 0;
            }
            else
            {
                foreach (var labM in this.labMaterials)
                {
                    if (labM.materialId == materialID)
                    {
                        return labM.materialNum;
                    }
                }
            }
            return 0;
        }

        public void failTest(int labCount)
        {
            // Each placeholder gets only its machine id, so materialId stays 0, materialName null
            // and materialNum 50, and getMaterialNumber(0) returns 50 for these entries.
            labMaterials = new LabMaterial[labCount];
            for(int i = 0; i < labCount; ++i)
            {
                LabMaterial labMaterial = new LabMaterial();
                labMaterial.labMachineId = i;
                labMaterials[i] = labMaterial;
            }
        }
    }

    public class test
    {
        public class LabMaterial
        {
            public int labMachineID;
            public int materialID;
            public string materialName;
            public int materialNum = 50;//for test
        }

        public Dictionary<int, LabMaterial> labMaterials;
    }
}
