/*
 * Provides a typed view over a device's MFI module property. The factory finds the module under
 * global modules, and members read or write its device side, enabled flag and mic level. The
 * pairing version identifier is split across two properties. Resetting for a new pairing adds one
 * to it, and the new values are either written onto the module or returned as serialised key and
 * value pairs.
 */
using System;
using System.Collections.Generic;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using PropertyId = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI.MfiPropertyItemIds;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public class MFIModel
    {
        private static string MFIModulePropertyKey => $"{StandardPropertyItemIds.GlobalModules}.{PropertyId.MfiModule}";
        private static string MFIMicLevelProperty => $"{MFIModulePropertyKey}.{PropertyId.StreamingDefaultMicLevel_dB}";

        /// <summary>
        /// Throws when the device has no global modules node. It returns false with a null model
        /// when IsNotNull reports the module absent.
        /// </summary>
        public static bool TryGetMFIModel(Device eulearDevice, out MFIModel streamingModel)
        {
            if (!eulearDevice.Properties.HasChildPropertyItem(StandardPropertyItemIds.GlobalModules))
            {
                throw new ArgumentException("Eulear Device does not have Global Module");
            }
            var mfiModule = eulearDevice.Properties[StandardPropertyItemIds.GlobalModules][PropertyId.MfiModule];

            if (mfiModule.IsNotNull())
            {
                streamingModel = new MFIModel(mfiModule);
                return true;
            }
            else
            {
                streamingModel = null;
                return false;
            }
        }

        private PropertyItem MFIModule { get; }

        private MFIModel(PropertyItem mfiModule)
        {
            MFIModule = mfiModule;
        }

        public IEnumerable<SerialisedPropertyItem> GetMFIPropertyKeyValueForResetingMFI()
        {
            var pairingVersionIdentifierPart1 = (byte)MFIModule[PropertyId.PairingVersionIdentifierPart1].AsNumeric().Value;
            var pairingVersionIdentifierPart2 = (int)MFIModule[PropertyId.PairingVersionIdentifierPart2].AsNumeric().Value;
            // Part1 holds the low byte and Part2 the higher bits. Example: Part1 255 and Part2 2
            // give (2<<8)+255 = 767, and adding one gives 768.
            var pairingVersionIdentifier = (pairingVersionIdentifierPart2 << 8) + (pairingVersionIdentifierPart1 & 0xFF);
            var newPairingIdentifier = pairingVersionIdentifier + 1;

            yield return new SerialisedPropertyItem(
                $"{MFIModulePropertyKey}.{PropertyId.PairingVersionIdentifierPart1}",
                $"{(newPairingIdentifier & 0xFF)}");

            yield return new SerialisedPropertyItem(
                $"{MFIModulePropertyKey}.{PropertyId.PairingVersionIdentifierPart2}",
                $"{((newPairingIdentifier >> 8) & 0xFFFFFF)}");
        }

        public void ResetStreamingModuleForNewPairing()
        {
            // The sequence is lazy, but both values come from the identifier computed before the
            // first yield, so writing Part1 does not change what is written to Part2.
            foreach (var keyValuePropertyItem in GetMFIPropertyKeyValueForResetingMFI())
            {
                MFIModule[keyValuePropertyItem.Identifier].SetValue(keyValuePropertyItem);
            }
        }

        public audEar CurrentBluetoothSide
        {
            // Any choice other than Left is read as Right.
            get => MFIModule[PropertyId.DeviceSide].AsChoice().Value == DeviceSideChoice.Left
                ? audEar.Left
                : audEar.Right;
            set => MFIModule[PropertyId.DeviceSide].SetByChoice(value == audEar.Left ? DeviceSideChoice.Left : DeviceSideChoice.Right);
        }

        public bool StreamingEnabled
        {
            get => MFIModule[PropertyId.Enabled].AsBool();
            set => MFIModule[PropertyId.Enabled].SetBool(value);
        }

        public decimal MFIMicLevel
        {
            get => MFIModule[PropertyId.StreamingDefaultMicLevel_dB].GetDecimal();
        }

        public SerialisedPropertyItem GetSerialisedPropertyForMicLevel(decimal value)
        {
            // Rounds to whole decibels with midpoints away from zero: 2.5 gives "3" and -2.5 gives
            // "-3".
            return new SerialisedPropertyItem(MFIMicLevelProperty, Math.Round(value, 0, MidpointRounding.AwayFromZero).ToString());   
        }
    }
}
