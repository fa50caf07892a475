// Stand-in for the CAD host program: loads the subassembly class and calls it as the host does.
using System;

class Program {
    static void Main() {
        Type type = Type.GetType("Subassembly.RStO12_Tafel_1_Zeile_3_V2020_1, RStO12_Tafel_1_Zeile_3_V2020_1", true);
        object subassembly = Activator.CreateInstance(type, true);
        foreach (string name in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }) {
            type.GetMethod(name).Invoke(subassembly, null);
        }
    }
}
