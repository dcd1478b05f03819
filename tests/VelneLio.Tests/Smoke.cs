using Xunit;
public class Smoke { [Fact] public void Works() { Assert.True(VelneLio.CommonRuntime.Helper.DateTimeHelper.IsNearlyMaxValue(System.DateTime.MaxValue)); } }
