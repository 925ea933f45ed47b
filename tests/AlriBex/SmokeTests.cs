using Xunit;
namespace Tests.AlriBex { public class Smoke { [Fact] public void Works() { Assert.True(true); } } }
