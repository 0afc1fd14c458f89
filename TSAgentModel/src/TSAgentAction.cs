/*
 * Pairs an action code with a string payload; it is marked Serializable and has no parameterless
 * constructor.
 */
using System;

namespace TSAgentModel
{
    [Serializable]
    public class TSAgentAction
    {
        public TSAgentActionEnum Action { get; set; }
        public String Data { get; set; }

        public TSAgentAction(TSAgentActionEnum Action, String Data)
        {
            this.Action = Action;
            this.Data = Data;
        }
    }
}
