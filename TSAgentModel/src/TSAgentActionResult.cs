/*
 * Result counterpart of TSAgentAction with the same shape: an action code and a string payload.
 */
using System;

namespace TSAgentModel
{
    [Serializable]
    public class TSAgentActionResult
    {
        public TSAgentActionEnum Action { get; set; }
        public String Data { get; set; }


        public TSAgentActionResult(TSAgentActionEnum Action, String Data)
        {
            this.Action = Action;
            this.Data = Data;
        }
    }
}
