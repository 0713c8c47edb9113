/*
 * Converts date properties between the stored DateTime and the public DateTimeOffset, storing UTC
 * and rejecting values outside the range the CMS data layer accepts. GetInternalValue and
 * SetInternalValue move the plain DateTime in and out of the property. ToInternal range-checks the
 * value and normalises it to UTC, and ToPublic hands the stored value to ToTimeStamp.
 */
using EPiServer.Core;
using static Dalnonix.Cms.Extensions.DateTimeExtensions;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping.ContentProperties;
using System;
using EPiServer.Data;
using Dalnonix.Cms.Service.V1.Problems;

// Unfortunately, supporting nullable DateTime introduce problems when mapping for nullable DateTime properties,
// e.g. <UtcDateTime?>. Writing a converter for such a type would not resolve the GetInternalValue-method which is needed for ToInternal-mappings,
// since each DateTime? property would result in DateTime of null.Value. This requires a quite large customization for the Core mapper to solve.
// How should null be handled for DateTimes anyway? Setting DateTime.MinValue or DateTime.MaxValue values would not be a viable option.
internal class DateTimeConverter : PropertyConverter<PropertyDate, DateTime, DateTimeOffset>
{
    /// <summary>
    /// The data layer's minimum and maximum are read as UTC instants, so the range check compares
    /// absolute points in time whatever offset the public value carries.
    /// </summary>
    private static readonly DateTimeOffset DateTimeMin = new DateTimeOffset(EPiServer.Data.DateTimeConverter.MinValue, TimeSpan.Zero);
    private static readonly DateTimeOffset DateTimeMax = new DateTimeOffset(EPiServer.Data.DateTimeConverter.MaxValue, TimeSpan.Zero);

    public override DateTime GetInternalValue(PropertyDate propertyData, PropertyMappingContext context)
    {
        // An unset date reads as DateTime.MinValue, the default for DateTime.
        return propertyData.Date.GetValueOrDefault();
    }

    public override void SetInternalValue(PropertyDate propertyData, DateTime internalValue)
    {
        propertyData.Date = internalValue;
    }

    public override DateTime ToInternal(DateTimeOffset publicValue, PropertyMappingContext mappingContext)
    {
        // DateTimeOffset comparisons use the UTC instant, so a value inside the limit in local
        // time can still fall outside once its offset is applied.
        if (publicValue < DateTimeMin || publicValue > DateTimeMax)
        {
            throw new InvalidModelException($"DateTime properties must be between '{DateTimeMin:O}' and '{DateTimeMax:O}'.", key: mappingContext.Key);
        }

        // UtcDateTime removes the offset: 10:00 at +02:00 becomes 08:00 with Kind Utc.
        return publicValue.UtcDateTime;
    }

    public override DateTimeOffset ToPublic(DateTime internalValue, PropertyMappingContext mappingContext)
    {
        return internalValue.ToTimeStamp();
    }
}
