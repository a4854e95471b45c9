/*
 * Orders parcels, or parcel types, by a fixed weight looked up per ParcelType, lowest weight
 * first. Both comparers share one weight table, so a Parcel sorts exactly as its ParcelTypeId
 * would. Special faults and aborts come first, then the generic types, webhooks, packages, content
 * and unlisted types, and envelopes last.
 */
using Gallerel.Libraries.Model.Parcels;
using Gallerel.Libraries.Model.Parcels.Types;

using System.Collections.Generic;

namespace Gallerel.WebAPICore.Helper;

internal static class ParcelHelper
{
    internal static CompareParcelTypes GetCompareParcelTypes()
    {
        return new CompareParcelTypes();
    }

    internal static CompareParcelTypesId GetCompareParcelTypesId()
    {
        return new CompareParcelTypesId();
    }

    internal class CompareParcelTypes : IComparer<Parcel>
    {
        public int Compare(Parcel x, Parcel y)
        {
            // Subtracting weights sorts ascending: IsSpecialFault (-250) against IsEnvelope (50)
            // gives -300, so the fault sorts first. The weights stay between -250 and 50, so the
            // subtraction cannot overflow.
            return Weight(x) - Weight(y);
        }

        private int Weight(Parcel pt)
        {
            // Reads the parcel's ParcelTypeId, so a Parcel is weighted the same as its type in
            // CompareParcelTypesId.
            return ParcelTypesExtention.GetWeight(pt.ParcelTypeId);
        }
    }

    internal class CompareParcelTypesId : IComparer<ParcelType>
    {
        public int Compare(ParcelType x, ParcelType y)
        {
            return Weight(x) - Weight(y);
        }

        private int Weight(ParcelType pt)
        {
            return ParcelTypesExtention.GetWeight(pt);
        }
    }

    private static class ParcelTypesExtention
    {
        public static int GetWeight(ParcelType pt)
        {
            // Types in the same group get adjacent weights, so a group sorts together; within it
            // the order is fixed, for example IsWebhookRequest (-100) before IsWebhookResponse
            // (-99).
            switch (pt)
            {
                // Webhooks
                case ParcelType.IsWebhookRequest:
                    return -100;

                case ParcelType.IsWebhookResponse:
                    return -99;

                // Packages
                case ParcelType.IsPackageRequest:
                    return -81;

                case ParcelType.IsPackageResponse:
                    return -80;

                // Special && Generic
                case ParcelType.IsSpecialFault:
                    return -250;

                case ParcelType.IsSpecialAborted:
                    return -249;

                case ParcelType.IsGenericFaultInfo:
                    return -201;

                case ParcelType.IsGenericCompleted:
                    return -200;

                case ParcelType.IsGenericAborted:
                    return -199;

                case ParcelType.IsGenericResponse:
                    return -190;

                case ParcelType.IsGenericRequest:
                    return -189;

                case ParcelType.IsGenericCreated:
                    return -187;

                case ParcelType.IsGenericDeleted:
                    return -186;

                case ParcelType.IsGenericUpdated:
                    return -185;

                case ParcelType.IsEnvelope:
                    return 50;  

                // Document Content
                case ParcelType.IsContent:
                    return 0;

                // Undefined
                default:
                    // Any type not listed weighs 0, the same as IsContent, so the comparers treat
                    // it as equal to content.
                    return 0;
            }
        }
    }
}
