using System.Globalization;
using System.Resources;

namespace VelneLio.Tests.CommonRuntime;

// Typed access to TestStrings.resx, as the resources designer writes it.
internal static class TestStrings
{
    private static ResourceManager _resourceManager;

    internal static ResourceManager ResourceManager =>
        _resourceManager ??= new ResourceManager(typeof(TestStrings).FullName, typeof(TestStrings).Assembly);

    internal static CultureInfo Culture { get; set; }
}
