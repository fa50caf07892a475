// Stand-in for the helper template that the CAD host ships beside its executable.
namespace Autodesk.SubassemblyComposer.CivilRuntime {
    public class %SubassemblyClassName_Proxy% {
        public void GetLogicalNames() { Say("GetLogicalNames"); }
        public void GetInputParameters() { Say("GetInputParameters"); }
        public void GetOutputParameters() { Say("GetOutputParameters"); }
        public void Draw() { Say("Draw"); }
        static void Say(string call) {
            System.Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
