/*
 * Unit-tests the channel cleanup rules and the listing reader directly, without starting the
 * program. Item builds a programme from minute offsets after one fixed evening. Correct puts a
 * previous, a middle and a next programme on a new Channel and runs CorrectProgramInfo, so each
 * case shows how the middle item and its neighbours change. The other facts cover end times,
 * reading a listing and releasing the config.
 */
using System;
using System.IO;
using System.Xml;
using Elroren.Xmltv;
using Xunit;

namespace NLGrabXMLTV.Tests
{
    public class CleanupRulesTests
    {
        /// <summary>
        /// Every time in these tests is this moment plus some minutes, so Item(30, 32) runs from 30
        /// to 32 minutes after it.
        /// </summary>
        private static readonly DateTime Evening = new DateTime(2026, 12, 13, 20, 0, 0);

        private static TvProgram Item(int StartMinute, int EndMinute, string ClumpIdx = null)
        {
            TvProgram Item = new TvProgram();
            Item.StartTime = Evening.AddMinutes(StartMinute);
            Item.EndTime = Evening.AddMinutes(EndMinute);
            Item.ClumpIdx = ClumpIdx;
            return Item;
        }

        /// <summary>
        /// Runs CorrectProgramInfo on previous, item and next, and returns the item.
        /// </summary>
        private static TvProgram Correct(TvProgram Previous, TvProgram Item, TvProgram Next)
        {
            // The three are added in this order, so CorrectProgramInfo sees Previous and Next as
            // the neighbours of Item; the same objects come back, so callers check the changes on
            // their own references.
            Channel Schedule = new Channel();
            Schedule.AddProgram(Previous);
            Schedule.AddProgram(Item);
            Schedule.AddProgram(Next);
            Schedule.CorrectProgramInfo();
            return Item;
        }

        [Fact]
        public void CorrectProgramInfo_flags_short_items_and_closes_the_hole()
        {
            // Two minutes, next starting off the half hour: the next one takes over the start.
            TvProgram Previous = Item(0, 25), Next = Item(32, 60);
            // Worked case: 30 to 32 is two minutes and 32 is off the half hour, so Next is
            // expected to move from 32 back to 30 and Previous to stretch from 25 to 30, closing
            // the hole.
            Assert.True(Correct(Previous, Item(30, 32), Next).Delete);
            Assert.Equal(Evening.AddMinutes(30), Next.StartTime);
            Assert.Equal(Evening.AddMinutes(30), Previous.EndTime);

            // Two minutes, next starting on the half hour: it keeps its start.
            Previous = Item(0, 28);
            Next = Item(30, 60);
            // Previous ends at 28 and the short item fills 28 to 30; Previous is expected to run
            // on to 30 while Next stays at 30.
            Assert.True(Correct(Previous, Item(28, 30), Next).Delete);
            Assert.Equal(Evening.AddMinutes(30), Next.StartTime);
            Assert.Equal(Evening.AddMinutes(30), Previous.EndTime);

            // Four minutes counts as short only with a clumpidx starting with "0"; then the next
            // one takes over its start even on the half hour.
            Next = Item(30, 60);
            Assert.True(Correct(Item(0, 26), Item(26, 30, "0/2"), Next).Delete);
            Assert.Equal(Evening.AddMinutes(26), Next.StartTime);
            Assert.False(Correct(Item(0, 26), Item(26, 30, "1/2"), Item(30, 60)).Delete);
            Assert.False(Correct(Item(0, 26), Item(26, 30), Item(30, 60)).Delete);
        }

        [Fact]
        public void EndTimeIsStartTimeNextProgram_takes_no_next_start_a_day_or_more_later()
        {
            Channel Schedule = new Channel();
            TvProgram First = Item(0, 30), Second = Item(45, 60);
            Schedule.AddProgram(First);
            Schedule.AddProgram(Second);
            Schedule.AddProgram(Item(24 * 60 + 60, 24 * 60 + 90));
            // Expected: First ends at 45, where Second starts, while Second keeps its stop of 60
            // because the next start lies 25 hours on.
            Schedule.EndTimeIsStartTimeNextProgram();
            Assert.Equal(Evening.AddMinutes(45), First.EndTime);
            Assert.Equal(Evening.AddMinutes(60), Second.EndTime);
        }

        [Fact]
        public void GetProgramsFromFile_keeps_configured_channels_and_a_programme_without_stop_is_dropped()
        {
            Channel Ned1 = new Channel();
            Ned1.Id = "ned1";
            Channel Ned2 = new Channel();
            Ned2.Id = "ned2";
            XmlTextReader Listing = new XmlTextReader(new StringReader(
                "<tv>\n<programme start=\"20261213200000 +0100\" stop=\"20261213210000 +0100\" channel=\"ned1\">\n" +
                "<title>Film</title>\n<desc>Eerste.\n\nTweede\nregel.</desc>\n</programme>\n" +
                "<programme start=\"20261213210000 +0100\" channel=\"ned1\">\n<title>Open einde</title>\n</programme>\n" +
                "<programme start=\"20261213200000 +0100\" stop=\"20261213210000 +0100\" channel=\"rtl4\">\n<title>Show</title>\n</programme>\n</tv>"));
            Listing.XmlResolver = null;

            // Ned2 comes first in the list, so the test also shows that programmes are matched by
            // channel id and not by list position; rtl4 is not in the list, and its programme
            // reaches neither channel.
            Xmltv.GetProgramsFromFile(Listing, new System.Collections.ArrayList { Ned2, Ned1 });

            Assert.Empty(Ned2.TvPrograms);
            Assert.Equal(2, Ned1.TvPrograms.Count);
            TvProgram Film = (TvProgram)Ned1.TvPrograms[0];
            // The blank line and each single line break in the desc become one space.
            Assert.Equal("Eerste. Tweede regel.", Film.Description);
            Assert.Equal("+0100", Film.TimeZone);
            Ned1.CorrectProgramInfo();
            Assert.False(Film.Delete);
            // The programme without stop is still read in; only CorrectProgramInfo marks it for
            // deletion.
            Assert.True(((TvProgram)Ned1.TvPrograms[1]).Delete);
        }

        [Fact]
        public void LoadChannelsFromConfig_lets_go_of_the_config_file()
        {
            string Folder = Runner.NewFolder();
            Runner.WriteConfig(Folder, "false", "ned1|NPO 1|1");
            string Config = Path.Combine(Folder, "Config.xml");
            Assert.Single(Xmltv.LoadChannelsFromConfig(Config));
            // Writing fails with a sharing violation while a reader still holds the file.
            File.WriteAllText(Config, "");
        }
    }
}
