/*
 * Supplies DeviceCaps objects by product id, parsing them on first request from XML strings held
 * in the Resources class and caching them for later calls. The static constructor builds what
 * every lookup relies on: a map from secondary product ids to the id whose caps they share, an XML
 * serializer that knows the HAL and UL serializable types, and two indexes from product id to
 * resource property name, one for expansion caps and one for plain caps. Get and TryGet first
 * collapse the id through that map, then check the matching cache, and only on a miss load and
 * deserialize the resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Properties;
using RentaZa.DAQami.Shared.Collections;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil
{
    /// <summary>
    /// Static DeviceCaps factory to not require creating caps for each new device
    /// </summary>
    public static class StaticDeviceCaps
    {
        private static readonly GalsarenXmlSerializer _serializer;
        private static readonly IDictionary<uint, string> _capsXml = new Dictionary<uint, string>();
        private static readonly IDictionary<uint, DeviceCaps> _staticCaps = new Dictionary<uint, DeviceCaps>();

        private static readonly IDictionary<uint, string> _expCapsXml = new Dictionary<uint, string>();
        private static readonly IDictionary<uint, DeviceCaps> _expStaticCaps = new Dictionary<uint, DeviceCaps>();

        /// <summary>
        /// Each key is a secondary id, and its value is the id whose caps resource it reuses.
        /// </summary>
        static StaticDeviceCaps()
        {
            // secondary pid->default pid mapping
            _pidMapper = new Dictionary<uint, uint>
                                 {
                                     { 135u, 117u },
                                     { 226u, 117u },
                                     { 291u, 117u },
                                     { 287u, 283u },
                                     { 286u, 282u },
                                     { 308u, 272u },
                                     { 309u, 273u },
                                     { 310u, 274u },
                                     { 140u, 132u },
                                     { 150u, 132u },
                                     { 175u, 152u },
                                     { 176u, 151u },
                                     { 248u, 130u },
                                     { 285u, 284u },
                                     { 305u, 306u },
                                     { 212u, 129u },
                                     { 149u, 146u }
                                 };

            // serializer with device types
            var typeMapping = new TwoWayDictionary<string, Type>();
            // The serializer resolves XML type names through this combined map of HAL and UL
            // plugin types.
            typeMapping.AddRange(HalBase.GetSerializerTypes());
            typeMapping.AddRange(ULPlugin.GetSerializerTypes());
            _serializer = new GalsarenXmlSerializer(typeMapping);

            // store caps xml resource keyed by pid
            // PIDs are determined by convention with ProductId cap xml names
            var props = typeof(Resources).GetProperties();
            foreach (var p in props)
            {
                string propName = p.Name;
                // Only string properties with names longer than five characters are considered.
                // The last five characters are dropped, and the rest must parse as a ProductId
                // member. For a name made of a member name, then _Exp, then five more characters,
                // both suffixes are removed and the entry goes into the expansion index.
                if (p.PropertyType != typeof(string) || propName.Length <= 5)
                    continue;
                string nameNoCapsSuffix = propName.Substring(0, propName.Length - 5);
                ProductId pidCapsOf;

                if (nameNoCapsSuffix.EndsWith("_Exp"))
                {
                    nameNoCapsSuffix = nameNoCapsSuffix.Substring(0, nameNoCapsSuffix.Length - 4);
                    if (Enum.TryParse(nameNoCapsSuffix, out pidCapsOf))
                    {
                        // Add throws on a duplicate id, which inside a static constructor surfaces
                        // as a TypeInitializationException on any later use of the class.
                        _expCapsXml.Add((uint)pidCapsOf, propName);
                    }
                }
                else
                {
                    if (Enum.TryParse(nameNoCapsSuffix, out pidCapsOf))
                    {
                        _capsXml.Add((uint)pidCapsOf, propName);
                    }
                }
            }
        }

        /// <summary>
        /// Maps one level only: 226 returns 117, while an unmapped id such as 117 returns itself.
        /// </summary>
        public static uint GetBaseMappedPid(uint pid)
        {
            if (PidMapper.ContainsKey(pid)) return PidMapper[pid];
            return pid;
        }

        private static readonly IDictionary<uint, uint> _pidMapper;
        public static IDictionary<uint, uint> PidMapper { get { return _pidMapper; } }

        public static DeviceCaps Get(uint productId, bool hasExpansion)
        {
            // After mapping, a secondary id shares the cached instance of its base id, so both
            // callers receive the same DeviceCaps object.
            productId = GetBaseMappedPid(productId);
            DeviceCaps caps;

            if (hasExpansion)
            {
                // On a cache miss, the resource index is read with its indexer, which throws
                // KeyNotFoundException when no resource exists for this id. The result is cached
                // only after deserialization succeeds.
                if (!_expStaticCaps.TryGetValue(productId, out caps))
                {
                    // get caps xml resource text based on PID
                    string rscKey = _expCapsXml[productId];
                    string capsXml = Resources.ResourceManager.GetString(rscKey);

                    // deserialize DeviceCaps from xml
                    var deviceCaps = (DeviceCaps)_serializer.DeserializeXml(capsXml, typeof(DeviceCaps), double.MaxValue);

                    _expStaticCaps.Add(productId, deviceCaps);
                    caps = deviceCaps;
                }
            }
            else
            {
                if (!_staticCaps.TryGetValue(productId, out caps))
                {
                    // get caps xml resource text based on PID
                    string rscKey = _capsXml[productId];
                    string capsXml = Resources.ResourceManager.GetString(rscKey);

                    // deserialize DeviceCaps from xml
                    var deviceCaps = (DeviceCaps)_serializer.DeserializeXml(capsXml, typeof(DeviceCaps), double.MaxValue);

                    _staticCaps.Add(productId, deviceCaps);
                    caps = deviceCaps;
                }
            }

            return caps;
        }

        /// <summary>
        /// Same lookup as Get, but it returns false with a null result when the id has no resource
        /// or when reading or deserializing throws. Nothing is cached on failure, so a later call
        /// tries again.
        /// </summary>
        public static bool TryGet(uint productId, bool hasExpansion, out DeviceCaps result)
        {
            try
            {
                productId = GetBaseMappedPid(productId);
                if (hasExpansion)
                {
                    if (!_expStaticCaps.TryGetValue(productId, out result))
                    {
                        // get caps xml resource text based on PID
                        string rscKey;
                        if (!_expCapsXml.TryGetValue(productId, out rscKey))
                        {
                            result = null;
                            return false;
                        }

                        string capsXml = Resources.ResourceManager.GetString(rscKey);

                        // deserialize DeviceCaps from xml
                        var deviceCaps = (DeviceCaps)_serializer.DeserializeXml(capsXml, typeof(DeviceCaps), double.MaxValue);

                        _expStaticCaps.Add(productId, deviceCaps);
                        result = deviceCaps;
                    }
                }
                else
                {
                    if (!_staticCaps.TryGetValue(productId, out result))
                    {
                        // get caps xml resource text based on PID
                        string rscKey;
                        if (!_capsXml.TryGetValue(productId, out rscKey))
                        {
                            result = null;
                            return false;
                        }

                        string capsXml = Resources.ResourceManager.GetString(rscKey);

                        // deserialize DeviceCaps from xml
                        var deviceCaps = (DeviceCaps)_serializer.DeserializeXml(capsXml, typeof(DeviceCaps), double.MaxValue);

                        _staticCaps.Add(productId, deviceCaps);
                        result = deviceCaps;
                    }
                }

                return true;
            }
            catch
            {
                // caller does not really need to handle exception
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Loads and caches the caps as a side effect of checking, since it runs the full TryGet.
        /// </summary>
        public static bool ContainsCaps(uint productId, bool hasExpansion)
        {
            DeviceCaps tempCaps;
            return TryGet(productId, hasExpansion, out tempCaps);
        }
    }
}
