/*
 * Converts a calendar event's recurrence type and repeat count into an XML rule string. One static
 * XmlDocument serves only as a factory for elements and attributes. Nodes are never added to it,
 * and the result is the OuterXml of a detached root. GetRecurrenceStr builds the recurrence, rule
 * and repeat skeleton, picks one pattern element based on the start date, and adds a count when
 * one is given.
 */
namespace Talnelio.Common.EcmDocuShareExporter
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class RecurrenceUtil
    {
        /// <summary>
        /// Shared by every call. firstDayOfWeekName is set only in the static constructor, so every
        /// rule starts its weeks on "su".
        /// </summary>
        private static readonly XmlDocument doc;
        private static string firstDayOfWeekName;

        static RecurrenceUtil()
        {
            doc = new XmlDocument();
            firstDayOfWeekName = "su"; // DateTime.DayOfWeek.Sunday
        }


        public static string GetRecurrenceStr(DateTime startDate, int recurrenceType, int numRepeat)
        {
            XmlElement rootEl = doc.CreateElement("recurrence");

            XmlElement ruleEl = doc.CreateElement("rule");
            rootEl.AppendChild(ruleEl);

            XmlElement firstDayEl = doc.CreateElement("firstDayOfWeek");
            ruleEl.AppendChild(firstDayEl);
            firstDayEl.InnerText = firstDayOfWeekName;

            XmlElement repeatEl = doc.CreateElement("repeat");
            ruleEl.AppendChild(repeatEl);

            XmlElement repeatTypeEl = null;


            // Type 1 is daily, 2 is weekly on the start weekday, 3 is every two weeks on that
            // weekday, 4 is monthly on the start day, and 5 is yearly on the start month and day.
            // Type 0 returns an empty string before anything is used.
            switch (recurrenceType)
            {
                case 0:
                    return string.Empty;
                case 1:
                    repeatTypeEl = CreateDailyElement();
                    break;
                case 2:
                    repeatTypeEl = CreateWeeklyElement(startDate, 1);
                    break;
                case 3:
                    repeatTypeEl = CreateWeeklyElement(startDate, 2);
                    break;
                case 4:
                    repeatTypeEl = CreateMonthlyElement(startDate);
                    break;
                case 5:
                    repeatTypeEl = CreateYearlyElement(startDate);
                    break;
            }

            repeatEl.AppendChild(repeatTypeEl);

            // A count of 0 omits repeatInstances. A count of 5 adds
            // <repeatInstances>5</repeatInstances> after the repeat element.
            if (numRepeat != 0) // any value other that 0, means user has selected 
            {
                XmlElement repeatInstancesEl = doc.CreateElement("repeatInstances");

                ruleEl.AppendChild(repeatInstancesEl);

                repeatInstancesEl.InnerText = numRepeat.ToString();
            }

            // Example: type 3 with a start on a Tuesday and count 4 gives
            // <recurrence><rule><firstDayOfWeek>su</firstDayOfWeek><repeat><weekly tu="TRUE"
            // weekFrequency="2"
            // /></repeat><repeatInstances>4</repeatInstances></rule></recurrence>.
            return rootEl.OuterXml;
        }

        private static XmlElement CreateDailyElement()
        {
            var dailyEl = doc.CreateElement("daily");
            var attribute = doc.CreateAttribute("dayFrequency");
            attribute.Value = "1";
            dailyEl.Attributes.Append(attribute);

            return dailyEl;
        }

        /// <summary>
        /// Returns a one-element array holding an attribute named by the weekday's two-letter code,
        /// with the value "TRUE" made by upper-casing bool.TrueString.
        /// </summary>
        private static XmlAttribute[] GetDaysAtts(DayOfWeek day)
        {
            var dayAtts = new List<XmlAttribute>();
            XmlAttribute tempAtt = null;
            switch (day)
            {
                case DayOfWeek.Friday:
                    tempAtt = doc.CreateAttribute("fr");
                    break;
                case DayOfWeek.Monday:
                    tempAtt = doc.CreateAttribute("mo");
                    break;
                case DayOfWeek.Saturday:
                    tempAtt = doc.CreateAttribute("sa");
                    break;
                case DayOfWeek.Sunday:
                    tempAtt = doc.CreateAttribute("su");
                    break;
                case DayOfWeek.Thursday:
                    tempAtt = doc.CreateAttribute("th");
                    break;
                case DayOfWeek.Tuesday:
                    tempAtt = doc.CreateAttribute("tu");
                    break;
                case DayOfWeek.Wednesday:
                    tempAtt = doc.CreateAttribute("we");
                    break;
            }

            tempAtt.Value = bool.TrueString.ToUpper();
            dayAtts.Add(tempAtt);
            return dayAtts.ToArray();
        }

        /// <summary>
        /// Marks only the start weekday, with weekFrequency 1 for type 2 and 2 for type 3.
        /// </summary>
        private static XmlElement CreateWeeklyElement(DateTime startDate, int weekFrequency)
        {
            XmlAttribute[] dayAtts = GetDaysAtts(startDate.DayOfWeek);
            XmlElement weeklyEl = doc.CreateElement("weekly");

            foreach (XmlAttribute att in dayAtts)
            {
                weeklyEl.Attributes.Append(att);
            }

            XmlAttribute weekFrequencyAtt = doc.CreateAttribute("weekFrequency");
            weekFrequencyAtt.Value = weekFrequency.ToString();
            weeklyEl.Attributes.Append(weekFrequencyAtt);
            
            return weeklyEl;
        }
        /// <summary>
        /// Repeats every month on the start date's day of month; day 31 gives day="31".
        /// </summary>
        private static XmlElement CreateMonthlyElement(DateTime startDate)
        {
            XmlElement monthFinalEl = doc.CreateElement("monthly");

            XmlAttribute monthFF = doc.CreateAttribute("monthFrequency");
            monthFF.Value = "1";
            monthFinalEl.Attributes.Append(monthFF);

            XmlAttribute dayFF = doc.CreateAttribute("day");
            dayFF.Value = startDate.Day.ToString();
            monthFinalEl.Attributes.Append(dayFF);

            
            return monthFinalEl;
        }
        /// <summary>
        /// Repeats every year on the start date's month and day; month 3, day 15 gives month="3"
        /// day="15" with yearFrequency="1".
        /// </summary>
        private static XmlElement CreateYearlyElement(DateTime startDate)
        {
            XmlElement yearlyEl = doc.CreateElement("yearly");

            XmlAttribute yearFF = doc.CreateAttribute("yearFrequency");
            yearFF.Value = "1";
            yearlyEl.Attributes.Append(yearFF);

            XmlAttribute monthFF = doc.CreateAttribute("month");
            monthFF.Value = startDate.Month.ToString();
            yearlyEl.Attributes.Append(monthFF);

            XmlAttribute dayFF = doc.CreateAttribute("day");
            dayFF.Value = startDate.Day.ToString();
            yearlyEl.Attributes.Append(dayFF);

            
            return yearlyEl;
        }
    }
}
