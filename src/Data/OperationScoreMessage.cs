/*
 * Defines score messages: a per-bottle operation score with a text and a level, and an evaluation
 * variant that adds a machine score, all with defaults.
 */
using UnityEngine;

namespace Data
{
    public class OperationScoreMessage
    {
        public int lab_bottle_score = 10;
    
        public string lab_op_msg = "on my god";

        public string lab_op_level = "high";
    }
    
    public class EvaluateScoreMessage : OperationScoreMessage
    {
        public int lab_machine_score = 100;
    }
}
