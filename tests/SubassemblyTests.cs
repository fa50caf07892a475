using System.Diagnostics;
using Xunit;

public class SubassemblyTests {
    const string Helper = "bfc1db2d0d5d4507ae202d09d1112bff_Proxy.dll";
    const string Template = "ProxyDllTemplate.tpl";
    const string Values = " RStO12_Tafel_1_Zeile_3_V2020_1 bfc1db2d0d5d4507ae202d09d1112bff 13.0.1361.0\n";
    static readonly string HostBuild = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Host/bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48"));

    // Copies the host stand-in's build into a fresh folder, lets the test shape it, and runs mono Host.exe there.
    static (string Out, string Err, int Code) Run(string dir, Action? shape = null) {
        if (!Directory.Exists(dir)) {
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "Host.exe", "RStO12_Tafel_1_Zeile_3_V2020_1.dll", Template }) {
                File.Copy(Path.Combine(HostBuild, file), Path.Combine(dir, file));
            }
        }
        shape?.Invoke();
        var start = new ProcessStartInfo("mono", "Host.exe") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        using Process process = Process.Start(start)!;
        Task<string> err = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, err.Result, process.ExitCode);
    }

    static string NewDir() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    [Fact]
    public void FirstUseCompilesHelperAndForwardsAllFourCalls() {
        string dir = NewDir();
        var run = Run(dir);
        Assert.Equal(0, run.Code);
        Assert.Equal("GetLogicalNames" + Values + "GetInputParameters" + Values + "GetOutputParameters" + Values + "Draw" + Values, run.Out);
        Assert.True(File.Exists(Path.Combine(dir, Helper)));
    }

    [Fact]
    public void CurrentHelperIsReusedAndNewerTemplateRebuildsIt() {
        string dir = NewDir(), helper = Path.Combine(dir, Helper), template = Path.Combine(dir, Template);
        Run(dir);
        DateTime built = File.GetLastWriteTimeUtc(helper);
        Assert.Equal(0, Run(dir).Code);
        Assert.Equal(built, File.GetLastWriteTimeUtc(helper));

        var run = Run(dir, () => {
            File.WriteAllText(template, File.ReadAllText(template).Replace("(call + \" ", "(\"changed \" + call + \" "));
            File.SetLastWriteTimeUtc(template, built.AddMinutes(1));
        });
        Assert.NotEqual(built, File.GetLastWriteTimeUtc(helper));
        Assert.StartsWith("changed GetLogicalNames" + Values, run.Out);
    }

    [Fact]
    public void MissingTemplateFailsTheCallsOrTheFirstUse() {
        string dir = NewDir();
        Run(dir);
        var run = Run(dir, () => File.Delete(Path.Combine(dir, Template)));
        Assert.NotEqual(0, run.Code);
        Assert.Contains("NullReferenceException", run.Err);
        Assert.True(File.Exists(Path.Combine(dir, Helper)));

        dir = NewDir();
        run = Run(dir, () => File.Delete(Path.Combine(dir, Template)));
        Assert.NotEqual(0, run.Code);
        Assert.Contains("TypeInitializationException", run.Err);
        Assert.Contains(Template, run.Err);
    }

    [Fact]
    public void TemplateThatDoesNotCompileFailsAndLeavesNoHelper() {
        string dir = NewDir(), template = Path.Combine(dir, Template);
        Run(dir);
        var run = Run(dir, () => {
            File.WriteAllText(template, "not C#");
            File.SetLastWriteTimeUtc(template, DateTime.UtcNow.AddMinutes(1));
        });
        Assert.NotEqual(0, run.Code);
        Assert.Contains("Failed to compile assembly from source!", run.Err);
        Assert.Contains("error CS", run.Err);
        Assert.False(File.Exists(Path.Combine(dir, Helper)));
    }
}
