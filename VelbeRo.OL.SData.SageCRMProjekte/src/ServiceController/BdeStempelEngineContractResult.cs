/*
 * Result objects for a stamping engine: an abstract base carries a new stamp id that starts at -1
 * until set, and the employee result adds a nullable context timestamp that starts empty.
 */
using System;

namespace VelbeRo.OL.SData.SageCRMProjekte.ServiceController
{
    abstract class BdeStempelEngineBaseResult
    {
        protected BdeStempelEngineBaseResult()
        {
            NewStempelId = -1;
        }
        public int NewStempelId { get; set; }
    }

    class BdeStempelEngineMitarbeiterResult : BdeStempelEngineBaseResult
    {
        public BdeStempelEngineMitarbeiterResult()
        {
            ContextDatumZeitStempel = null;
        }

        public DateTime? ContextDatumZeitStempel { get; set; }
    }
}
