/*
 * Tests the irrigation network domain classes with small numbers that can be checked by hand. It
 * covers reservoir level–volume interpolation, volume and depth of reaches with rectangular,
 * trapezoidal and closed-conduit sections, and channel totals over reaches. It also covers gate
 * flow ramps, consumer flow averaging and the SubSystem lookups. Reservoir and Reach build the
 * shared fixtures, and each assertion can be traced from their numbers.
 */
using System;
using CalviNor.HydraulicStructures.Domain.IrrigationNetwork;
using Xunit;

namespace CalviNor.HydraulicStructures.Tests
{
    public class IrrigationNetworkTests
    {
        /// <summary>
        /// The three table rows read, by the assertions, as level, volume and surface area:
        /// 100/0/10, 110/100/20 and 120/300/40. Usable volume runs from level 105 up to full
        /// storage at 120.
        /// </summary>
        internal static ValleyDamedReservoir Reservoir(string name)
        {
            var dam = new ValleyDamedReservoir { Name = name, CalculateLevel = true, MinimumExplorationLevel = 105, FullStorgeLevel = 120 };
            dam.AddLevelVolumeRelations(new LevelVolumeRelation(100, 0, 10));
            dam.AddLevelVolumeRelations(new LevelVolumeRelation(110, 100, 20));
            dam.AddLevelVolumeRelations(new LevelVolumeRelation(120, 300, 40));
            return dam;
        }

        /// <summary>
        /// Every reach is 100 long, and the three Geometry values go straight to its cross-section.
        /// </summary>
        internal static ChannelReach Reach(string name, CrossSection.CrossSectionTypes type, double g1, double g2, double g3)
        {
            return new ChannelReach
            {
                Name = name, Length = 100,
                CrossSection = new CrossSection { CrossSectionType = type, Geometry1 = g1, Geometry2 = g2, Geometry3 = g3 }
            };
        }

        [Fact]
        public void ReservoirInterpolatesTheLevelTableAndGivesTheUsableVolume()
        {
            var dam = Reservoir("Dam");
            // Volume 200 is halfway from 100 to 300, so the area lies halfway from 20 to 40 and
            // the level halfway from 110 to 120.
            Assert.Equal(30, dam.GetSurfaceAreaFromVolume(200), 9);
            Assert.Equal(115, dam.GetLevelFromVolume(200), 9);
            // Level 105 is halfway from 100 to 110, which gives volume 50.
            Assert.Equal(50, dam.GetVolumeFromLevel(105), 9);
            // Depth is level 115 minus the table's lowest level, 100.
            Assert.Equal(15, dam.GetDepthFromVolume(200), 9);

            dam.CurrentVolume = 200;
            Assert.Equal(115, dam.CurrentLevel, 9);
            // The percentage goes by volume: (200 − 50) / (300 − 50) = 60%, with volume 50 at
            // level 105 and volume 300 at level 120.
            Assert.Equal(60, dam.GetCurrentUsableVolumePercentage(), 9);
            Assert.Equal(115, dam.GetLevelFromPercentageOfUsableVolume(60), 9);
            // Levels below 105 give 0 and levels above 120 give 100.
            Assert.Equal(0, dam.GetUsableVolumePercentage(104));
            Assert.Equal(100, dam.GetUsableVolumePercentage(121));
            // A volume above the table's top of 300 throws.
            Assert.Throws<NotSupportedException>(() => dam.GetLevelFromVolume(301));

            // With CalculateLevel off, the imposed level is returned whatever the volume.
            dam.CalculateLevel = false;
            dam.ImposedLevel = 112;
            Assert.Equal(112, dam.GetLevelFromVolume(5), 9);
        }

        [Fact]
        public void ReachGivesDepthAreaAndVolumeForEachSectionShape()
        {
            var rect = Reach("R", CrossSection.CrossSectionTypes.Rectangular, 3, 2, 0);
            // Volume 300 over length 100 is a section area of 3, which gives depth 1.5 and a
            // surface area of 200, a width of 2 over the length.
            Assert.Equal(1.5, rect.GetDepthFromVolume(300), 9);
            Assert.Equal(200, rect.GetSurfaceAreaFromVolume(300), 9);
            Assert.Equal(300, rect.GetVolumeFromLevel(1.5), 9);

            var trap = Reach("T", CrossSection.CrossSectionTypes.Trapezoidal, 1, 2, 4);
            // Again a section area of 3, here reached at depth 1 with a surface width of 4, so 400
            // over the length.
            Assert.Equal(1, trap.GetDepthFromVolume(300), 9);
            Assert.Equal(400, trap.GetSurfaceAreaFromVolume(300), 9);
            Assert.Equal(300, trap.GetVolumeFromLevel(1), 9);

            var pipe = Reach("C", CrossSection.CrossSectionTypes.ClosedConduit, 2, 0, 0);
            // Full depth 2 holds 100π, an area of π over the length; half that volume fills the
            // pipe to depth 1.
            Assert.Equal(1, pipe.GetDepthFromVolume(100 * Math.PI / 2), 6);
            Assert.Equal(2, pipe.GetDepthFromVolume(100 * Math.PI), 6);
            Assert.Equal(0, pipe.GetDepthFromVolume(0));
            // A closed conduit reports no surface area.
            Assert.Equal(0, pipe.GetSurfaceAreaFromVolume(50));
            Assert.Equal(100 * Math.PI / 2, pipe.GetVolumeFromLevel(1), 6);
        }

        [Fact]
        public void ChannelLengthAndMaxFlowRateFollowItsReaches()
        {
            var channel = new Channel();
            var first = Reach("A", CrossSection.CrossSectionTypes.Rectangular, 3, 2, 0);
            first.MaximumFlow = 8;
            channel.AddChannelReach(first);
            // MaxFlowRate is the smallest MaximumFlow of the reaches and Length is their sum: 8
            // and 100, then min(8, 5) = 5 and 200, then back to 8 and 100 after the removal.
            Assert.Equal(8, channel.MaxFlowRate);
            Assert.Equal(100, channel.Length);

            var second = Reach("B", CrossSection.CrossSectionTypes.Rectangular, 3, 2, 0);
            second.MaximumFlow = 5;
            channel.AddChannelReach(second);
            Assert.Equal(5, channel.MaxFlowRate);
            Assert.Equal(200, channel.Length);

            channel.RemoveChannelReach(second);
            Assert.Equal(8, channel.MaxFlowRate);
            Assert.Equal(100, channel.Length);
        }

        [Fact]
        public void GateRampsItsFlowOpeningAndClosing()
        {
            var gate = new ManualGate { MaximumFlow = 10, OpenClosingTime = 100 };
            // A new gate starts closed.
            Assert.Equal(Gate.GateStatusTypes.Closed, gate.GateStatus);

            // The ramp is MaximumFlow / OpenClosingTime = 0.1 per time unit, so 30 adds 3 to a
            // CurrentFlowOld of 0.
            gate.OpenGate(30);
            Assert.Equal(3, gate.CurrentFlowNew, 9);
            Assert.Equal(Gate.GateStatusTypes.Opening, gate.GateStatus);

            // CurrentFlowOld is set by hand; 8 + 3 = 11 is capped at 10, and reaching the cap
            // marks the gate opened.
            gate.CurrentFlowOld = 8;
            gate.OpenGate(30);
            Assert.Equal(10, gate.CurrentFlowNew, 9);
            Assert.Equal(Gate.GateStatusTypes.Opened, gate.GateStatus);

            // CurrentFlowOld is still 8, so closing gives 8 − 3 = 5.
            gate.CloseGate(30);
            Assert.Equal(5, gate.CurrentFlowNew, 9);
            Assert.Equal(Gate.GateStatusTypes.Closing, gate.GateStatus);

            gate.CurrentFlowOld = 2;
            // 2 − 3 would be negative, so the flow stops at 0 and the gate is closed.
            gate.CloseGate(30);
            Assert.Equal(0, gate.CurrentFlowNew);
            Assert.Equal(Gate.GateStatusTypes.Closed, gate.GateStatus);
        }

        [Fact]
        public void GateOpeningGraduallyIntoADamIsCappedByHowFullTheDamIs()
        {
            // There is no level table here; only the imposed level 115 matters, three quarters of
            // the way from 100 to 120.
            var dam = new ValleyDamedReservoir { CalculateLevel = false, ImposedLevel = 115, MinimumExplorationLevel = 100, FullStorgeLevel = 120 };
            var gate = new ManualGate { MaximumFlow = 10, OpenClosingTime = 100, OpenGradually = true };
            dam.AddInflowConnection(gate);

            gate.OpenGate(30);
            // Gradual opening into the dam gives 10 × (1 − 0.75) = 2.5, and that capped flow
            // already counts as opened.
            Assert.Equal(2.5, gate.CurrentFlowNew, 9);
            Assert.Equal(Gate.GateStatusTypes.Opened, gate.GateStatus);
        }

        [Fact]
        public void ConsumerFlowIsTheMeanOfTheLastTwoFlows()
        {
            var dam = Reservoir("Dam");
            var consumer = new GenericWaterConsumer("Farm", "irrigation");
            dam.AddWaterConsumer(consumer);
            // AddWaterConsumer sets the consumer's Source to the dam.
            Assert.Same(dam, consumer.Source);

            // Each new flow is averaged with the previous one: (0 + 4) / 2 = 2, then (4 + 6) / 2 =
            // 5.
            consumer.SetNewFlow(4);
            Assert.Equal(2, consumer.CurrentFlow);
            consumer.SetNewFlow(6);
            Assert.Equal(5, consumer.CurrentFlow);
            Assert.Equal("Agriculture", WaterConsumer.GetConsumerTypeName(WaterConsumer.WaterConsumerTypes.AgricultureConsumer));
        }

        [Fact]
        public void SubSystemFindsStructuresByNameWithoutAccentsAndKnowsTheFlowDirection()
        {
            var sub = new SubSystem("Norte", "");
            var dam = Reservoir("Barragem de São Domingos");
            var reach = Reach("Canal Principal", CrossSection.CrossSectionTypes.Rectangular, 3, 2, 0);
            var gate = new ManualGate { Name = "Comporta Açude" };
            dam.AddOutflowConnection(gate);
            reach.AddInflowConnection(gate);
            sub.AddWaterStructures(dam);
            sub.AddWaterStructures(reach);
            sub.AddWaterStructures(gate);

            // Surrounding spaces and accents are ignored, so Sao matches São.
            Assert.Same(dam, sub.GetWaterContainerByName(" Barragem de Sao Domingos "));
            Assert.Same(gate, sub.GetWaterObjectConnectorByName("Comporta Acude"));
            // Each name lookup keeps to its own kind: the gate is not a water container.
            Assert.Null(sub.GetWaterContainerByName("Comporta Açude"));
            // A connector prints as its source's name, a dash, and its destination's name.
            Assert.Equal("Barragem de São Domingos - Canal Principal", gate.ToString());
            // The connection has a direction, from the dam through the gate to the reach.
            Assert.True(sub.WaterContainersAreConnected(dam, reach));
            Assert.False(sub.WaterContainersAreConnected(reach, dam));
            // Exactly one of the three structures added counts as manageable.
            Assert.Single(sub.ManageableObjects);
        }
    }
}
