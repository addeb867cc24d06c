/*
 * Defines lab dimensions, defaulting to three machines, three rows and five bottles.
 */
using UnityEngine;

namespace Data
{
    public class Lab
    {
        public int lab_machine_num = 3;
        public int lab_row_num = 3;
        public int lab_bottle_num = 5;
    }

    public class LabGuide
    {

    }
}
