/*
 * Drives the LunarPrototype scene through HostTest's Run commands, checking labels, the rendered
 * screen and the single CargoShip's delivered count as production starts, pauses, switches routes,
 * resumes and exits to the menu.
 */
using AlneLin.Prototype;
using Xunit;

namespace LunarHost.Tests
{
    /// <summary>Job 7: the sandbox scene.</summary>
    public sealed class SandboxTests : HostTest
    {
        [Fact]
        public void ProductionDeliversSamplesAndAnglesSwitch()
        {
            Start("LunarPrototype");
            Assert.Equal("Образцов доставлено: 0", Text("deliveryLabel"));
            Assert.Equal("Запустить производство", Text("productionButtonLabel"));
            // Waiting before the click shows that nothing is delivered until production is
            // started.
            Run("wait 10");
            Assert.Equal("Образцов доставлено: 0", Text("deliveryLabel"));
            Run("click productionButton");
            Assert.Equal("Пауза производства", Text("productionButtonLabel"));
            Run("wait 40");
            var ship = One<CargoShip>();
            Assert.True(ship.SamplesDelivered > 0);
            Assert.Equal($"Образцов доставлено: {ship.SamplesDelivered}", Text("deliveryLabel"));
            Run("click productionButton", "wait 15");
            // The count is read after the "wait 15" that follows the pause click, and the next
            // wait must leave it unchanged.
            int paused = ship.SamplesDelivered;
            Run("wait 20");
            Assert.Equal(paused, ship.SamplesDelivered);
            Assert.Contains("[drillRoute.standard] (disabled)", Screen());
            Run("click drillRoute.high");
            string screen = Screen();
            Assert.Contains("[drillRoute.high] (disabled)", screen);
            // Stripping carriage returns lets this match the standard button ending its line with
            // no "(disabled)" suffix.
            Assert.Contains("[drillRoute.standard]\n", screen.Replace("\r", ""));
            Assert.Contains("[processorRoute.standard] (disabled)", screen);
            Run("click processorRoute.low", "click productionButton", "wait 40");
            Assert.True(ship.SamplesDelivered > paused);
            Run("click menu", "wait 1");
            Assert.Equal("LunarMenu", Scene);
        }
    }
}
