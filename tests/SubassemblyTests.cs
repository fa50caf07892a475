using System.Diagnostics;
using Xunit;

public class SubassemblyTests {
    const string Helper = "bfc1db2d0d5d4507ae202d09d1112bff_Proxy.dll";
    const string Template = "ProxyDllTemplate.tpl";
    const string Values = " RStO12_Tafel_1_Zeile_3_V2020_1 bfc1db2d0d5d4507ae202d09d1112bff 13.0.1361.0\n";
    static readonly string HostBuild = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Host/bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48"));

    // A fresh folder holding the host stand-in's build: Host.exe, the library and the template.
    static string NewHost() {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        foreach (string file in new[] { "Host.exe", "RStO12_Tafel_1_Zeile_3_V2020_1.dll", Template }) {
            File.Copy(Path.Combine(HostBuild, file), Path.Combine(dir, file));
        }
        return dir;
    }

    // Runs mono Host.exe in the folder, as a user starts the program.
    static (string Out, string Err, int Code) Run(string dir) {
        var start = new ProcessStartInfo("mono", "Host.exe") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        using Process process = Process.Start(start)!;
        Task<string> err = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, err.Result, process.ExitCode);
    }

    [Fact]
    public void FirstUseCompilesHelperAndForwardsAllFourCalls() {
        string dir = NewHost();
        var run = Run(dir);
        Assert.Equal(0, run.Code);
        Assert.Equal("GetLogicalNames" + Values + "GetInputParameters" + Values + "GetOutputParameters" + Values + "Draw" + Values, run.Out);
        Assert.True(File.Exists(Path.Combine(dir, Helper)));
    }

    [Fact]
    public void CurrentHelperIsReusedAndNewerTemplateRebuildsIt() {
        string dir = NewHost(), helper = Path.Combine(dir, Helper), template = Path.Combine(dir, Template);
        Run(dir);
        DateTime built = File.GetLastWriteTimeUtc(helper);
        Assert.Equal(0, Run(dir).Code);
        Assert.Equal(built, File.GetLastWriteTimeUtc(helper));

        File.WriteAllText(template, File.ReadAllText(template).Replace("(call + \" ", "(\"changed \" + call + \" "));
        File.SetLastWriteTimeUtc(template, built.AddMinutes(1));
        var run = Run(dir);
        Assert.NotEqual(built, File.GetLastWriteTimeUtc(helper));
        Assert.StartsWith("changed GetLogicalNames" + Values, run.Out);
    }

    [Fact]
    public void MissingTemplateFailsTheCallsOrTheFirstUse() {
        string dir = NewHost();
        Run(dir);
        File.Delete(Path.Combine(dir, Template));
        var run = Run(dir);
        Assert.NotEqual(0, run.Code);
        Assert.Contains("NullReferenceException", run.Err);
        Assert.True(File.Exists(Path.Combine(dir, Helper)));

        dir = NewHost();
        File.Delete(Path.Combine(dir, Template));
        run = Run(dir);
        Assert.NotEqual(0, run.Code);
        Assert.Contains("TypeInitializationException", run.Err);
        Assert.Contains(Template, run.Err);
    }

    [Fact]
    public void TemplateThatDoesNotCompileFailsAndLeavesNoHelper() {
        string dir = NewHost(), template = Path.Combine(dir, Template);
        Run(dir);
        File.WriteAllText(template, "not C#");
        File.SetLastWriteTimeUtc(template, DateTime.UtcNow.AddMinutes(1));
        var run = Run(dir);
        Assert.NotEqual(0, run.Code);
        Assert.Contains("Failed to compile assembly from source!", run.Err);
        Assert.Contains("error CS", run.Err);
        Assert.False(File.Exists(Path.Combine(dir, Helper)));
    }
}
