using Xunit;
public class SmokeTests { [Fact] public void Works() { Assert.Equal("x", System.Configuration.ConfigurationManager.AppSettings["probe"]); } }
