/*
 * Builds a small irrigation network in memory, saves it through one session scope and reads it
 * back in a second to check that it survives the round trip. The network is a reservoir feeding a
 * channel reach through a manual gate, a consumer on that reach, and a pumping station whose one
 * pump starts and stops on logical tests. Structures, level and depth curves, the gate connection
 * and the pump conditions are all checked after reload. The reservoir and reach come from
 * IrrigationNetworkTests helpers, so the volume-to-level and volume-to-depth figures asserted here
 * depend on the curves those helpers build.
 */
using System;
using System.Linq;
using CalviNor.HydraulicStructures.Domain;
using CalviNor.HydraulicStructures.Domain.IrrigationNetwork;
using CalviNor.LogicalTests.Domain;
using PT.FrameworkIntegration.DAL;
using CalviNor.Tests;
using Xunit;

namespace CalviNor.HydraulicStructures.Tests
{
    public class PersistenceTests
    {
        [Fact]
        public void WaterSystemSavesAndLoadsBackWhole()
        {
            // The Single and Count checks below rely on the reset database holding nothing but
            // what this test saves.
            IBDManagerBaseClass db = TestDatabase.Reset("hydraulicstructures");
            var system = new WaterSystem("Vale", "rega");
            var sub = new SubSystem("Norte", "bloco norte");
            system.AddSubSystem(sub);
            var dam = IrrigationNetworkTests.Reservoir("Barragem");
            var reach = IrrigationNetworkTests.Reach("Canal", CrossSection.CrossSectionTypes.Trapezoidal, 1, 2, 4);
            var gate = new ManualGate { Name = "Comporta", MaximumFlow = 10, OpenClosingTime = 100 };
            // The gate is the reservoir's outflow and the reach's inflow;
            // WaterContainersAreConnected checks this link after reload.
            dam.AddOutflowConnection(gate);
            reach.AddInflowConnection(gate);
            var consumer = new GenericWaterConsumer("Regante", "");
            reach.AddWaterConsumer(consumer);
            var start = new WaterLevelInWaterContainer("Nivel alto", "Barragem", WaterLevelInWaterContainer.RelationTypes.Greater_Than) { WaterLevel = 115 };
            var night = new TimeOfDayTest { Name = "Noite", StartInstant = new DateTime(2000, 1, 1, 22, 0, 0), EndInstant = new DateTime(2000, 1, 1, 6, 0, 0), InsidePeriod = true };
            var station = new PumpingStation("Elevatoria");
            // The start test is used twice, inside the And combination and as the stop condition,
            // so both conditions refer to one object.
            var pump = new Pump { Name = "B1", NominalFlow = 0.5, PumpStatusType = Pump.PumpStatusTypes.Active,
                StartOperationCondition = new LogicalCombination(LogicalCombination.LogicalOperators.And, start, night) { Name = "Arranque" },
                StopOperationCondition = start };
            station.AddPump(pump);
            foreach (WaterStructure structure in new WaterStructure[] { dam, reach, gate, consumer, station })
                sub.AddWaterStructures(structure);
            using (ISessionScope scope = db.NewISessionScope(true))
            {
                // The logical tests and their combination are saved on their own, ahead of the
                // system and subsystem that hold the pump referring to them.
                scope.Save(start);
                scope.Save(night);
                scope.Save(pump.StartOperationCondition);
                scope.Save(system);
                scope.Save(sub);
                scope.CommitAndClose();
            }

            // A separate scope reads the graph back, so the checks run on loaded objects rather
            // than on those built above.
            using (ISessionScope scope = db.NewISessionScope(false))
            {
                SubSystem loaded = Assert.Single(scope.Session.Get<WaterSystem>(system.ID).SubSystems);
                Assert.Equal(5, loaded.WaterStructures.Count);
                var lDam = (ValleyDamedReservoir)loaded.GetWaterContainerByName("Barragem");
                // Volume 200 must give level 115, the same threshold the Nivel alto test compares
                // against.
                Assert.Equal(115, lDam.GetLevelFromVolume(200), 9);
                ChannelReach lReach = loaded.ChannelReachessInSubSystem.Single();
                // Depth 1 for volume 300 checks that the trapezoidal cross-section came back with
                // its dimensions.
                Assert.Equal(1, lReach.GetDepthFromVolume(300), 9);
                Assert.True(loaded.WaterContainersAreConnected(lDam, lReach));
                Assert.Equal(10, loaded.ManualGatesInSubSystem.Single().MaximumFlow);
                Assert.Equal("Regante", Assert.Single(lReach.WaterConsumers).Name);
                Pump lPump = Assert.Single(loaded.PumpingStationsInSubSystem.Single().ActivePumpsBinding);
                // The text is built from both loaded tests: the level, threshold and reservoir
                // name of the first, then the name of the second, joined by and.
                Assert.Equal("(Nível  > 115 in Barragem and Noite)", lPump.StartOperationCondition.FullTestString);
                Assert.Equal("Nivel alto", lPump.StopOperationCondition.Name);
            }
        }
    }
}
