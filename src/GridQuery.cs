/*
 * Builds the SQL text for a grid of meter readings for one billing month, which is passed as a
 * yyyyMM integer. StringFormat picks one of two query templates by Program.ConnectionType and
 * turns the month into its first and last day. It stores the first day in the static
 * Program.CurrentDate and fills the template's three placeholders. StringFormatSort calls it and
 * appends an ORDER BY on up to three columns of the outer derived table MAIN. Each row pairs a
 * property meter with its previous and current readings, mutation total, average, units, a booking
 * inside the month and meter-replacement details.
 */
using System;

namespace IxviLin
{
    class GridQuery
    {
        /// <summary>
        /// billingmonth is read as yyyyMM: 202402 gives month 2 and year 2024, so {0} becomes
        /// 202402, {1} "01 February 2024" and {2} "29 February 2024". Each call overwrites
        /// Program.CurrentDate with midnight on the first day of that month.
        /// </summary>
        public static string StringFormat(int billingmonth)
        {
            string query = "";
            // The first template uses #date# literals and computes Difference from the
            // CurrentReading and PreviousReading aliases in the same SELECT list. The other
            // template puts dates in single quotes.
            if (Program.ConnectionType == ConnectionType.XeroData)
            {
                // PreviousReading is the highest Reading of the latest billing month before {0}
                // (PMR.BM); when that is not above zero, it falls back to InitialReading and then
                // to 0.00. TotalMutation is the month's summed MutationUsage, or 0. CurrentReading
                // is the highest SavedMeterReadings Value, or '0.000' when that is null or empty.
                // Average is AVG(Difference) over earlier months. Replacements up to {0} join to
                // the meter being replaced, and rows whose joined replacement has an earlier month
                // are dropped. Bookings count when they arrive on or after {1}, leave on or before
                // {2} and are not status 'C'.
                query = "SELECT * FROM (SELECT MD.Code As PropertyCode, Item.Description As PropertyDescription, MD.Category As Category, BOOK.BookingNumber as ReservationNumber, BOOK.ClientCode As CustomerCode, BOOK.ClientDescription As Description, IDP.MunicipalAccNum01 As AccountNumber, MD.ChargeCode As ChargeCode, MD.Id As MeterDetailsId, MD.MeterNumber As MeterNumber, (SELECT TOP 1 ReadingDate FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC) As PreviousReadingDate, (SELECT TOP 1 ReadingDate FROM SavedMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value  DESC) As CurrentReadingDate, IIF((SELECT TOP 1 Reading FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC)>0,(SELECT TOP 1 Reading FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC), IIF(MD.InitialReading IS NULL, 0.00, MD.InitialReading)) As PreviousReading,  IIF((SELECT SUM(MutationUsage) FROM MeterMutationReadings MMR WHERE MMR.BillingMonth = '{0}' AND MMR.MeterDetailsId = MD.Id) IS NULL, 0, (SELECT SUM(MutationUsage) FROM MeterMutationReadings MMR WHERE MMR.BillingMonth = '{0}' AND MMR.MeterDetailsId = MD.Id)) As TotalMutation, IIF((SELECT TOP 1 Value FROM SavedMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value DESC) IS NOT NULL AND (SELECT TOP 1 Value FROM SavedMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value DESC) <> '', (SELECT TOP 1 Value FROM SavedMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value DESC), '0.000') As CurrentReading, PMR.A As Average, CurrentReading - PreviousReading As Difference, (SELECT TOP 1 UnitMeasurement FROM MeterCategories WHERE DefaultCharge = MD.ChargeCode AND Description = MD.Category) As Units, BOOK.Status, BOOK.Invoiced, MD.ReplacedReading, MD.OldMDId, MD.NewMDId, MD.ReplacedDate, MD.MO.BillingMonth As OldBillingMonth, MD.MN.BillingMonth As NewBillingMonth, MD.OldMeterNumber As OldMeterNumber, MD.Clock As Clock FROM ((((SELECT * FROM (SELECT MDS1.Id As Id,  MDS1.Code As Code, MDS1.Category As Category, MDS1.InitialReading, MDS1.ChargeCode As ChargeCode, MDS1.MeterNumber As MeterNumber, MR.OldMeterDetailsId As OldMDId, MR.NewMeterDetailsId As NewMDId, MDOld.Id As NewMeterId, MDS1.Clock As Clock, MR.ReplacedDate, MR.BillingMonth FROM ((MeterDetails MDS1 LEFT JOIN (SELECT * FROM MeterReplacements WHERE BillingMonth <= '{0}') MR ON MR.OldMeterDetailsId = MDS1.Id) LEFT JOIN MeterDetails MDOld ON MR.NewMeterDetailsId = MDOld.Id)) As MO LEFT JOIN (SELECT MR.BillingMonth, MR.NewMeterDetailsId, MDNew.ReplacedReading As ReplacedReading, MDNew.MeterNumber As OldMeterNumber FROM ((MeterDetails MDS2 LEFT JOIN MeterReplacements MR ON MR.NewMeterDetailsId = MDS2.Id) LEFT JOIN MeterDetails MDNew ON MR.OldMeterDetailsId = MDNew.Id)) As MN ON MO.Id = MN.MR.NewMeterDetailsId WHERE (MO.BillingMonth =  '{0}' OR MO.BillingMonth IS NULL) ) MD INNER JOIN Item ON MD.Code = Item.Code) INNER JOIN ItemDetailsProperty IDP ON Item.Code = IDP.Code) LEFT JOIN (SELECT Code, MeterDetailsId, MAX(ReadingDate) As RT, MAX(BillingMonth) As BM, AVG(Difference) As A FROM PropertyMeterReadings WHERE BillingMonth < '{0}' GROUP BY Code, MeterDetailsId) As PMR ON MD.Id = PMR.MeterDetailsId) LEFT JOIN (SELECT BookingNumber, ClientCode, ClientDescription, Invoiced, ItemCode, Status, Invoiced FROM Bookings WHERE [ArrivalDate] >= #{1}# AND [DepartureDate] <= #{2}# AND Status <> 'C') AS BOOK ON BOOK.ItemCode = Item.Code) MAIN ";
            }
            else
            {
                // Uses the same joins and columns as the first template, but Difference is not
                // inside MAIN. It comes from a second copy of the query, the derived table
                // sgfdsdwfw, listed beside MAIN in the FROM clause, and SELECT DISTINCT * then
                // drops duplicate rows. Both copies must be changed together so the two readings
                // used for Difference match the ones shown. The embedded \r\n and indentation are
                // only whitespace in the SQL.
                query = "SELECT DISTINCT * FROM (SELECT (CurrentReading - PreviousReading) As Difference FROM (SELECT MD.Code As PropertyCode, Item.Description As PropertyDescription, MD.Category As Category, BOOK.BookingNumber as ReservationNumber, BOOK.ClientCode As CustomerCode,\r\n                            BOOK.ClientDescription As Description, IDP.MunicipalAccNum01 As AccountNumber, MD.ChargeCode As ChargeCode, MD.Id As MeterDetailsId, MD.MeterNumber As MeterNumber, \r\n                            (SELECT TOP 1 ReadingDate FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC) As PreviousReadingDate,\r\n                            (SELECT TOP 1 ReadingDate FROM SavedMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value  DESC) As CurrentReadingDate,\r\n\r\n                            IIF((SELECT TOP 1 Reading FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC)> 0,\r\n                            (SELECT TOP 1 Reading FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC), \r\n                            IIF(MD.InitialReading IS NULL, 0.00, MD.InitialReading)) As PreviousReading,\r\n\r\n                            IIF((SELECT SUM(MutationUsage) FROM MeterMutationReadings MMR WHERE MMR.BillingMonth = '{0}' AND MMR.MeterDetailsId = MD.Id) IS NULL, 0, (SELECT SUM(MutationUsage) FROM MeterMutationReadings MMR WHERE MMR.BillingMonth = '{0}' AND MMR.MeterDetailsId = MD.Id)) As TotalMutation,\r\n\r\n                            IIF((SELECT TOP 1 Value FROM SavedMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value DESC) IS NOT NULL AND(SELECT TOP 1 Value FROM SavedMeterReadings\r\n                            WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value DESC) <> '', (SELECT TOP 1 Value FROM SavedMeterReadings WHERE Code = PMR.Code\r\n                            AND MeterDetailsId = MD.Id ORDER BY Value DESC), '0.000') As CurrentReading,\r\n\r\n                            PMR.A As Average, (SELECT TOP 1 UnitMeasurement FROM MeterCategories WHERE DefaultCharge = MD.ChargeCode\r\n                            AND Description = MD.Category) As Units, BOOK.Status, BOOK.Invoiced, MD.ReplacedReading, MD.OldMDId, MD.NewMDId, MD.ReplacedDate, MD.BillingMonth As OldBillingMonth, \r\n                            MD.BillingMonth As NewBillingMonth, MD.OldMeterNumber As OldMeterNumber, MD.Clock As Clock FROM((((SELECT* FROM (SELECT MDS1.Id As Id, MDS1.Code As Code, MDS1.Category As Category,\r\n                            MDS1.InitialReading, MDS1.ChargeCode As ChargeCode, MDS1.MeterNumber As MeterNumber, MR.OldMeterDetailsId As OldMDId, MR.NewMeterDetailsId As NewMDId, MDOld.Id As NewMeterId,\r\n                            MDS1.Clock As Clock, MR.ReplacedDate, MR.BillingMonth FROM ((MeterDetails MDS1 LEFT JOIN (SELECT* FROM MeterReplacements WHERE BillingMonth <= '{0}') MR ON\r\n                            MR.OldMeterDetailsId = MDS1.Id) LEFT JOIN MeterDetails MDOld ON MR.NewMeterDetailsId = MDOld.Id)) As MO LEFT JOIN(SELECT MR.BillingMonth, MR.NewMeterDetailsId,\r\n                            MDNew.ReplacedReading As ReplacedReading, MDNew.MeterNumber As OldMeterNumber FROM ((MeterDetails MDS2 LEFT JOIN MeterReplacements MR ON MR.NewMeterDetailsId = MDS2.Id)\r\n                            LEFT JOIN MeterDetails MDNew ON MR.OldMeterDetailsId = MDNew.Id)) As MN ON MO.Id = MN.NewMeterDetailsId WHERE(MO.BillingMonth = '{0}' OR MO.BillingMonth IS NULL) )\r\n                            MD INNER JOIN Item ON MD.Code = Item.Code) INNER JOIN ItemDetailsProperty IDP ON Item.Code = IDP.Code) LEFT JOIN(SELECT Code, MeterDetailsId, MAX(ReadingDate) As RT,\r\n                            MAX(BillingMonth) As BM, AVG(Difference) As A FROM PropertyMeterReadings WHERE BillingMonth < '{0}' GROUP BY Code, MeterDetailsId) As PMR ON MD.Id = PMR.MeterDetailsId) \r\n                            LEFT JOIN(SELECT BookingNumber, ClientCode, ClientDescription, Invoiced, ItemCode, Status FROM Bookings WHERE [ArrivalDate] >= '{1}'\r\n                            AND[DepartureDate] <= '{2}' AND Status<> 'C') AS BOOK ON BOOK.ItemCode = Item.Code) As sfds) as sgfdsdwfw, \r\n\r\n                            (SELECT MD.Code As PropertyCode, Item.Description As PropertyDescription, MD.Category As Category, BOOK.BookingNumber as ReservationNumber, BOOK.ClientCode As CustomerCode,\r\n                            BOOK.ClientDescription As Description, IDP.MunicipalAccNum01 As AccountNumber, MD.ChargeCode As ChargeCode, MD.Id As MeterDetailsId, MD.MeterNumber As MeterNumber, \r\n                            (SELECT TOP 1 ReadingDate FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC) As PreviousReadingDate,\r\n                            (SELECT TOP 1 ReadingDate FROM SavedMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value  DESC) As CurrentReadingDate,\r\n\r\n                            IIF((SELECT TOP 1 Reading FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC)> 0,\r\n                            (SELECT TOP 1 Reading FROM PropertyMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id AND BillingMonth = PMR.BM ORDER BY Reading DESC), \r\n                            IIF(MD.InitialReading IS NULL, 0.00, MD.InitialReading)) As PreviousReading,\r\n\r\n                            IIF((SELECT SUM(MutationUsage) FROM MeterMutationReadings MMR WHERE MMR.BillingMonth = '{0}' AND MMR.MeterDetailsId = MD.Id) IS NULL, 0, (SELECT SUM(MutationUsage) FROM MeterMutationReadings MMR WHERE MMR.BillingMonth = '{0}' AND MMR.MeterDetailsId = MD.Id)) As TotalMutation,\r\n\r\n                            IIF((SELECT TOP 1 Value FROM SavedMeterReadings WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value DESC) IS NOT NULL AND(SELECT TOP 1 Value FROM SavedMeterReadings\r\n                            WHERE Code = PMR.Code AND MeterDetailsId = MD.Id ORDER BY Value DESC) <> '', (SELECT TOP 1 Value FROM SavedMeterReadings WHERE Code = PMR.Code\r\n                            AND MeterDetailsId = MD.Id ORDER BY Value DESC), '0.000') As CurrentReading,\r\n\r\n                            PMR.A As Average, (SELECT TOP 1 UnitMeasurement FROM MeterCategories WHERE DefaultCharge = MD.ChargeCode\r\n                            AND Description = MD.Category) As Units, BOOK.Status, BOOK.Invoiced, MD.ReplacedReading, MD.OldMDId, MD.NewMDId, MD.ReplacedDate, MD.BillingMonth As OldBillingMonth, \r\n                            MD.BillingMonth As NewBillingMonth, MD.OldMeterNumber As OldMeterNumber, MD.Clock As Clock FROM((((SELECT* FROM (SELECT MDS1.Id As Id, MDS1.Code As Code, MDS1.Category As Category,\r\n                            MDS1.InitialReading, MDS1.ChargeCode As ChargeCode, MDS1.MeterNumber As MeterNumber, MR.OldMeterDetailsId As OldMDId, MR.NewMeterDetailsId As NewMDId, MDOld.Id As NewMeterId,\r\n                            MDS1.Clock As Clock, MR.ReplacedDate, MR.BillingMonth FROM ((MeterDetails MDS1 LEFT JOIN (SELECT* FROM MeterReplacements WHERE BillingMonth <= '{0}') MR ON\r\n                            MR.OldMeterDetailsId = MDS1.Id) LEFT JOIN MeterDetails MDOld ON MR.NewMeterDetailsId = MDOld.Id)) As MO LEFT JOIN(SELECT MR.NewMeterDetailsId,\r\n                            MDNew.ReplacedReading As ReplacedReading, MDNew.MeterNumber As OldMeterNumber FROM ((MeterDetails MDS2 LEFT JOIN MeterReplacements MR ON MR.NewMeterDetailsId = MDS2.Id)\r\n                            LEFT JOIN MeterDetails MDNew ON MR.OldMeterDetailsId = MDNew.Id)) As MN ON MO.Id = MN.NewMeterDetailsId WHERE(MO.BillingMonth = '{0}' OR MO.BillingMonth IS NULL) )\r\n                            MD INNER JOIN Item ON MD.Code = Item.Code) INNER JOIN ItemDetailsProperty IDP ON Item.Code = IDP.Code) LEFT JOIN(SELECT Code, MeterDetailsId, MAX(ReadingDate) As RT,\r\n                            MAX(BillingMonth) As BM, AVG(Difference) As A FROM PropertyMeterReadings WHERE BillingMonth< '{0}' GROUP BY Code, MeterDetailsId) As PMR ON MD.Id = PMR.MeterDetailsId) \r\n                            LEFT JOIN(SELECT BookingNumber, ClientCode, ClientDescription, Invoiced, ItemCode, Status FROM Bookings WHERE [ArrivalDate] >= '{1}'\r\n                            AND[DepartureDate] <= '{2}' AND Status<> 'C') AS BOOK ON BOOK.ItemCode = Item.Code) as MAIN ";
            }
            string strMonth = "";

            // The last two digits pick an English month name, which Convert.ToDateTime then parses
            // with the current culture. A value outside 1 to 12 leaves strMonth empty, so the text
            // holds no month name.
            switch (billingmonth % 100)
            {
                case 1: strMonth = "January"; break;
                case 2: strMonth = "February"; break;
                case 3: strMonth = "March"; break;
                case 4: strMonth = "April"; break;
                case 5: strMonth = "May"; break;
                case 6: strMonth = "June"; break;
                case 7: strMonth = "July"; break;
                case 8: strMonth = "August"; break;
                case 9: strMonth = "September"; break;
                case 10: strMonth = "October"; break;
                case 11: strMonth = "November"; break;
                case 12: strMonth = "December"; break;
                default: strMonth = ""; break;
            }

            // For 202402 the text is "1 February 2024"; integer division drops the month digits to
            // leave the year.
            Program.CurrentDate = Convert.ToDateTime(string.Format("1 {0} {1}", strMonth, billingmonth / 100));


            // Fills {0} with the raw integer, which the SQL compares as text such as '202402'. {1}
            // gets the month's first day, and {2} gets the last day, found by adding a month and
            // stepping back one day: 1 March 2024 minus a day gives 29 February 2024. Dates use
            // the current culture's month names. The templates may hold no braces besides {0}, {1}
            // and {2}, since string.Format throws a FormatException on any other brace.
            query = string.Format(query, billingmonth, new DateTime(Program.CurrentDate.Year, Program.CurrentDate.Month, 1).ToString("dd MMMM yyyy"), new DateTime(Program.CurrentDate.Year, Program.CurrentDate.Month, 1).AddMonths(1).AddDays(-1).ToString("dd MMMM yyyy"));
            return query;
        }

        /// <summary>
        /// sortfield needs at least three entries. The first is always used; the second and third
        /// are each skipped on their own when they equal "None". Names are appended as given, so
        /// they must be columns of MAIN.
        /// </summary>
        public static string StringFormatSort(int billingmonth, string[] sortfield)
        {

            string query = StringFormat(billingmonth);

            // Both templates end with the derived table aliased MAIN followed by a space, so the
            // clause joins cleanly. For example, {"PropertyCode", "None", "MeterNumber"} gives
            // "ORDER BY MAIN.PropertyCode, MAIN.MeterNumber".
            query += "ORDER BY MAIN." + sortfield[0];

            if (sortfield[1] != "None")
            {
                query += ", MAIN." + sortfield[1];
            }

            if (sortfield[2] != "None")
            {
                query += ", MAIN." + sortfield[2];
            }

            return query;
        }
    }
}
