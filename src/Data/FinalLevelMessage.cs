/*
 * Defines a message with a text and a level string, both prefilled with defaults.
 */
using UnityEngine;

namespace Data
{
    public class FinalLevelMessage
    {
        public string lab_op_msg = "good job";

        public string lab_op_level = "high";
    }
}
