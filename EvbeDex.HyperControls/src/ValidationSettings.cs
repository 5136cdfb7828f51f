/*
 * Carries client-validation settings; DropDownSetting sets vcID to its list's client ID and adds
 * module names to VMs.
 */
using System.Collections.Generic;

namespace EvbeDex.HyperControls
{
    public class ValidationSettings
    {
        public string lt = "";
        public string vcID = "";
        public List<string> VMs = new List<string>();
        public Dictionary<string, object> VPs = new Dictionary<string, object>();

    }
}
