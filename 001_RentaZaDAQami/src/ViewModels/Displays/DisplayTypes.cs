/*
 * Holds the fixed set of four display kinds. Each kind is paired with its localized label, icon
 * path and a factory for its display model. The static constructor builds them once, before any
 * member is first used. CreateDisplay finds the entry that matches an enum value and calls its
 * factory.
 */
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.Displays;
using System;
using System.Collections.Generic;

namespace RentaZa.DAQami.ViewModels.Displays
{
    public static class DisplayTypes
    {
        private static readonly DisplayType[] _allDisplayTypes;

        public static DisplayType Scalar { get; private set; }
        public static DisplayType Strip { get; private set; }
        public static DisplayType Block { get; private set; }
        public static DisplayType Output { get; private set; }

        public static IEnumerable<DisplayType> AllDisplayTypes
        {
            get { return _allDisplayTypes; }
        }

        public static DisplayModel CreateDisplay(DisplayTypeEnum type)
        {
            // Each case calls its entry's factory, so every call returns a newly constructed
            // model. An enum value outside the four cases throws InvalidOperationException.
            switch (type)
            {
                case DisplayTypeEnum.Scalar:
                    return Scalar.CreateDisplayModel();
                case DisplayTypeEnum.Strip:
                    return Strip.CreateDisplayModel();
                case DisplayTypeEnum.Block:
                    return Block.CreateDisplayModel();
                case DisplayTypeEnum.Output:
                    return Output.CreateDisplayModel();
                default:
                    throw new InvalidOperationException("Unknown display type");
            }
        }

        static DisplayTypes()
        {
            Scalar = new DisplayType(
                LocalizedLabels.Scalar,
                DisplayTypeEnum.Scalar,
                "/Images/Icons/icon-display-scalar-32x32.png",
                () => new ScalarViewDisplayModel());

            Strip = new DisplayType(
                LocalizedLabels.Strip,
                DisplayTypeEnum.Strip,
                "/Images/Icons/icon-display-strip-32x32.png",
                () => new StripChartDisplayModel());

            Block = new DisplayType(
                LocalizedLabels.Block,
                DisplayTypeEnum.Block,
                "/Images/Icons/icon-display-osc-32x32.png",
                () => new BlockChartDisplayModel());
            
            Output = new DisplayType(
                LocalizedLabels.Output,
                DisplayTypeEnum.Output,
                "/Images/Icons/icon-display-output-32x32.png",
                () => new OutputDisplayModel());
            
            // Sets the order AllDisplayTypes yields: Scalar, Strip, Block, Output. This line must
            // run after the four properties are assigned, because it reads them.
            _allDisplayTypes = new DisplayType[] { Scalar, Strip, Block, Output };
        }
    }
}
