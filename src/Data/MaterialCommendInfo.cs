/*
 * Carries a single material id, which is returned by a recommendation request.
 */
using UnityEngine;

namespace Data
{
    public class MaterialCommendInfo
    {
        public int high_material_id;
    }
}
