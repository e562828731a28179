using System.Reflection;
using System.Runtime.CompilerServices;
using MilaVio.Common.Context;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Session;
using Xunit;

namespace Privito.Tests;

/// <summary>
/// RallazoRunningContext.Instance without its constructor, which builds WPF controls and windows: only what
/// its constructor and Init set that the session and observation jobs read (the process inventory, the
/// process parameters, a session in the given folder), the WPF fields left null.
/// </summary>
static class RunningContextSetup
{
    static readonly FieldInfo s_instance = typeof(RallazoRunningContext).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);

    public static RallazoRunningContext Install(RallazoProcessId processId, DirectoryInfo sessionFolder)
    {
        var context = (RallazoRunningContext)RuntimeHelpers.GetUninitializedObject(typeof(RallazoRunningContext));
        typeof(RallazoRunningContext).GetField("m_dicProcessParameters", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(context, new Dictionary<RallazoProcessId, ProcessParams>());
        context.ProcessInventory = new RallazoProcessInventory();
        Assert.True(context.ProcessInventory.Load());
        context.Session = new RallazoSession { ProcessId = processId };
        Assert.True(context.Session.SetWorkingFolder(sessionFolder));
        s_instance.SetValue(null, context);
        return context;
    }

    public static void Remove() => s_instance.SetValue(null, null);
}
