/*
 * Two enumerations name the workbook's tables and the text keys for its sheets, columns, option
 * values and error types. Each TPTable member carries its table name in a DescriptionAttribute.
 * TemplateKeys members carry no attribute, so each identifier is itself the key.
 */
using System.ComponentModel;

namespace Synoro.Products.TourPlanner.Model
{
    /// <summary>
    /// Description values are the table names used in the spreadsheet; renaming one breaks lookup
    /// of that table.
    /// </summary>
    public enum TPTable
    {
        /// <summary>
        /// Implicit values run from 0 for Shipments to 5 for Errors in declaration order, so
        /// reordering members changes any stored numeric value.
        /// </summary>
        [DescriptionAttribute("InputShipmentsTable")]
        Shipments,
        [DescriptionAttribute("InputLocationsTable")]
        Locations,
        [DescriptionAttribute("InputTransportersTable")]
        Transporters,
        [DescriptionAttribute("InputConfigurationTable")]
        Configuration,
        [DescriptionAttribute("OutputTable")]
        Output,
        [DescriptionAttribute("ErrorsTable")]
        Errors
    };

    /// <summary>
    /// Names are used as template keys, so renaming a member changes the key looked up.
    /// </summary>
    public enum TemplateKeys
    {
        /// <summary>
        /// With no explicit values, x_x_x_Yes is 0 and x_x_x_No is 1; inserting a member above any
        /// key shifts the numbers of all keys below it.
        /// </summary>
        x_x_x_Yes,
        x_x_x_No,
        Sheet_Transporters,
        Sheet_Locations,
        Sheet_Shipments,
        Sheet_Output,
        Sheet_Errors,
        Sheet_Configuration,
        Objectives_UsedTransporters,
        Objectives_TransportationTime,
        Objectives_StandingTime,
        Objectives_Duration,

        /// <summary>
        /// Blank lines only group the keys; they do not affect values, which keep counting on from
        /// the previous member.
        /// </summary>
        Table_Shipments_TimeWindow,
        Table_Configuration_OvernightAllowed_Yes,
        Table_Configuration_OvernightAllowed_Limited,
        Table_Configuration_OvernightAllowed_No,
        Table_Configuration_Name,
        Table_Configuration_Value,
        Table_Configuration_Depot,
        Table_Configuration_DayStart,
        Table_Configuration_DayEnd,
        Table_Configuration_HandlingTime,
        Table_Configuration_DepotTime,
        Table_Configuration_OvernightAllowed,
        Table_Configuration_MaxTourDuration,
        Table_Output_TextInvalidOutput,


        Table_Transporters_Description,
        Table_Transporters_Capacity,
        Table_Transporters_Speed,
        Table_Transporters_Name,
        Table_Transporters_Class,

        Table_Locations_Name,
        Table_Locations_Searchstring,

        Table_Shipments_ID,
        Table_Shipments_Location,
        Table_Shipments_Units,
        Table_Shipments_Type,
        Table_Shipments_Type_Pickup,
        Table_Shipments_Type_Delivery,
        Table_Shipments_Splittable,
        Table_Shipments_From,
        Table_Shipments_To,

        Table_Errors_Tour,
        Table_Errors_ErrorType,
        Table_Errors_Resolvable,
        Table_Errors_ErrorType_Unplannable,
        Table_Errors_ErrorType_Overnight,
        Table_Errors_ErrorType_AmountCapacity,
        Table_Errors_ErrorType_Internal,

        Table_Output_Tour,
        Table_Output_Transporter,
        Table_Output_Shipment,
        Table_Output_Units,
        Table_Output_DeliveryStart,
        Table_Output_ArrivalTime,
        /// <summary>
        /// Header keys are declared last, so adding new keys after them leaves every earlier
        /// implicit value unchanged.
        /// </summary>
        Sheet_Transporters_Header,
        Sheet_Locations_Header,
        Sheet_Shipments_Header,
        Sheet_Output_Header,
        Sheet_Configuration_Header,
        Sheet_Errors_Header,
    }
}
