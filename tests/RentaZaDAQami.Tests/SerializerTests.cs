/*
 * Checks that the XML serializer rebuilds an object graph and enforces its version rules.
 * CreateSerializer builds a name-to-type map from the HAL's serializer types plus TestNode. Each
 * test serializes with one version number and then deserializes against a current version.
 * TestNode writes its fields into a keyed dictionary, and its DeserializationResult constructor
 * reads them back under the same keys, so the two sides must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvaVik;
using MelvaVik.Exceptions;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Shared.Collections;
using Xunit;

namespace RentaZaDAQami.Tests
{
    /// <summary>A serializable test node: a name, a child, a list of children, a dictionary and a list of plain values.</summary>
    public class TestNode : IGalsarenSerializable
    {
        public string Name;
        public TestNode Child;
        public List<TestNode> Children = new List<TestNode>();
        public Dictionary<string, double> Values = new Dictionary<string, double>();
        public List<IComparable> Marks = new List<IComparable>();
        public Range Range;

        public TestNode(string name) { Name = name; }

        /// <summary>
        /// Called by the serializer on load. Each key here must match a key written by
        /// GetSerializableProperties.
        /// </summary>
        public TestNode(DeserializationResult properties)
        {
            Name = properties.GetValue<string>("Name");
            // The key "Child2" differs from the field name, so only the key ties this read to the
            // write. TryGetValue is used for Child and Range because a leaf node or TestNode("x")
            // carries null in them.
            Child = properties.TryGetValue<TestNode>("Child2");
            Children = properties.GetValue<List<TestNode>>("Children");
            Values = properties.GetValue<Dictionary<string, double>>("Values");
            Marks = properties.GetValue<List<IComparable>>("Marks");
            Range = properties.TryGetValue<Range>("Range");
        }

        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
            {
                { "Name", Name }, { "Child2", Child }, { "Children", Children }, { "Values", Values }, { "Marks", Marks }, { "Range", Range }
            };
        }
    }

    public class SerializerTests
    {
        private static GalsarenXmlSerializer CreateSerializer()
        {
            // The map is two-way, so a type can be found from its name and a name from its type.
            var types = new TwoWayDictionary<string, Type>();
            foreach (var pair in HalBase.GetSerializerTypes())
                types.Add(pair.Key, pair.Value);
            // Registered beside the HAL's types so the nested test nodes get a name of their own.
            types.Add("TestNode", typeof(TestNode));
            return new GalsarenXmlSerializer(types);
        }

        [Fact]
        public void NestedGraphOfObjectsListsAndDictionaries_SurvivesARoundTrip()
        {
            var root = new TestNode("root") { Range = new Range(-10, 10, Units.Volts) };
            root.Child = new TestNode("child");
            root.Children.Add(new TestNode("first"));
            // The same instance as root.Child, so the test at 275 can check that the loaded graph
            // keeps one shared object and does not hold two copies.
            root.Children.Add(root.Child);
            root.Values.Add("gain", 1.5);
            // An int and a string side by side as IComparable. The check at 277 compares their
            // ToString forms, so it does not rest on the runtime type the int comes back as.
            root.Marks.Add(3);
            root.Marks.Add("three");

            var serializer = CreateSerializer();
            // The graph is written under a "Config" root at version 3.1 and read back with 3.1 as
            // the current version.
            var xml = serializer.Serialize(root, "Config", 3.1);
            var loaded = (TestNode)serializer.DeserializeXml(xml, typeof(TestNode), 3.1);

            Assert.Equal("root", loaded.Name);
            Assert.Equal("child", loaded.Child.Name);
            Assert.Equal(new[] { "first", "child" }, loaded.Children.Select(c => c.Name));
            Assert.Same(loaded.Child, loaded.Children[1]);
            Assert.Equal(1.5, loaded.Values["gain"]);
            Assert.Equal(new[] { "3", "three" }, loaded.Marks.Select(m => m.ToString()));
            Assert.Equal(-10, loaded.Range.Min);
            Assert.Equal(Units.Volts, loaded.Range.Units);
        }

        [Fact]
        public void VersionCheck_RefusesNewerAndUnversionedFiles()
        {
            var serializer = CreateSerializer();
            var xml = serializer.Serialize(new TestNode("x"), "Config", 3.2);
            // The file says 3.2, which is newer than the reader's 3.1, so it is refused.
            Assert.Throws<InvalidSerializationVersionException>(() => serializer.DeserializeXml(xml, typeof(TestNode), 3.1));
            // Hand-written XML with no version on its root is refused the same way.
            Assert.Throws<InvalidSerializationVersionException>(() => serializer.DeserializeXml("<Config><TestNode Id=\"0\" Name=\"x\" /></Config>", typeof(TestNode), 3.1));
        }

        [Fact]
        public void SampleCountStopTrigger_FromAnOldFileStopsOnAnalogIn()
        {
            var serializer = CreateSerializer();
            // The cast of null picks the IHalDevice constructor overload. DigitalIn is not
            // AnalogIn, so the two loads can be told apart.
            var trigger = new SampleCountStopTrigger((IHalDevice)null) { SampleCount = 250, Subsystem = ChannelGroupType.DigitalIn };
            var newer = (SampleCountStopTrigger)serializer.DeserializeXml(serializer.Serialize(trigger, "T", 3.1), typeof(Trigger), 3.1);
            // The same trigger written as version 3.0. The asserts below show that SampleCount
            // survives, but Subsystem comes back as AnalogIn and not as the DigitalIn that was
            // written.
            var older = (SampleCountStopTrigger)serializer.DeserializeXml(serializer.Serialize(trigger, "T", 3.0), typeof(Trigger), 3.1);
            Assert.Equal(250, older.SampleCount);
            Assert.Equal(ChannelGroupType.DigitalIn, newer.Subsystem);
            Assert.Equal(ChannelGroupType.AnalogIn, older.Subsystem);
        }
    }
}
