/*
 * Tests opening and reading data files through DataSourceManager, which sets each opened source's
 * kind from its file extension and adds the source to the manager's list of open sources. They
 * also cover the time manager, the plot scene and MFileSplitter. Each test writes its input files
 * with DataFiles into a temporary folder, which is deleted when the test ends. The fixed
 * timestamps let each expected range, neighbour, maximum and piece be worked out by hand.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyriza;
using Cyriza.SystemMessages;
using Xunit;

namespace Neuraview.Tests
{
    public class DataSourceTests
    {
        [Theory]
        [InlineData("CSC1.ncs", CyrizaDataTypeManaged.CONTINUOUS_CHANNEL, 1)]
        [InlineData("Raw.nrd", CyrizaDataTypeManaged.AD_SUBCHANNEL, 3)]
        [InlineData("TT1.ntt", CyrizaDataTypeManaged.TETRODE_SPIKE, 4)]
        public void OpensEachSampledKindAndReadsItsRange(string name, CyrizaDataTypeManaged kind, int subchannels)
        {
            // The tetrode file is written with no -Subchannels line, yet four subchannels are
            // expected, so its record size comes from its kind. The raw file declares its three
            // subchannels in its header.
            using var files = new DataFiles();
            string path = kind == CyrizaDataTypeManaged.TETRODE_SPIKE
                ? files.Write(name, "", w => { foreach (ulong ts in new ulong[] { 1000, 2000 }) { w.Write(ts); for (int s = 0; s < 4; s++) w.Write((short)s); } })
                : files.Sampled(name, subchannels, 1000, 2000, 5000);
            using var manager = new DataSourceManager();

            IDataSourceInfo source = manager.OpenDataSource(path);

            Assert.Equal(kind, source.GetDataType());
            Assert.Equal(subchannels, source.GetSubchannelCount());
            Assert.Equal(1000UL, source.GetFirstTimestamp());
            // Data is written at 1000, 2000 and 5000, but the tetrode only gets records at 1000
            // and 2000, so its last timestamp is 2000.
            Assert.Equal(kind == CyrizaDataTypeManaged.TETRODE_SPIKE ? 2000UL : 5000UL, source.GetLastTimestamp());
            Assert.Equal(new[] { path }, manager.GetListOfOpenFiles());
        }

        [Fact]
        public void OpensAnEventFileWithItsRecords()
        {
            using var files = new DataFiles();
            string path = files.Events("Events.nev", (100, 1, "start"), (900, 2, "stop"));
            using var manager = new DataSourceManager();

            IDataSourceInfo source = manager.OpenDataSource(path);

            Assert.Equal(CyrizaDataTypeManaged.CYRIZA_EVENTS, source.GetDataType());
            Assert.Equal(100UL, source.GetFirstTimestamp());
            Assert.Equal(900UL, source.GetLastTimestamp());
            // The file holds only indices 0 and 1, so the asked range 1 to 5 gives only the second
            // record.
            var records = source.GetRecordsBetweenIndices(1, 5, null);
            Assert.Equal("1", Assert.Single(records)["Index"]);
            Assert.Equal("stop", records[0]["EventString"]);
            Assert.Equal("2", records[0]["nttl"]);
        }

        /// <summary>
        /// The source has data at 10 and 20. For 30 to 40 only 20 lies before the range, for 1 to 5
        /// only 10 lies after it, and 12 to 18 falls between the two. A range holding a record (20
        /// in 20 to 25) gives EQUAL, with both neighbours left at 0 even though 10 lies before it.
        /// </summary>
        [Theory]
        [InlineData(30, 40, CyrizaRelativeDataLocationToRange.HasDataBeforeRange, 20, 0)]
        [InlineData(1, 5, CyrizaRelativeDataLocationToRange.HasDataAfterRange, 0, 10)]
        [InlineData(12, 18, CyrizaRelativeDataLocationToRange.HasDataBeforeAndAfterRange, 10, 20)]
        [InlineData(20, 25, CyrizaRelativeDataLocationToRange.EQUAL, 0, 0)]
        public void ClassifiesDataAroundARangeWithItsNeighbours(ulong start, ulong end, CyrizaRelativeDataLocationToRange expected, ulong previous, ulong next)
        {
            using var files = new DataFiles();
            using var manager = new DataSourceManager();
            IDataSourceInfo source = manager.OpenDataSource(files.Sampled("a.ncs", 1, 10, 20));

            CyrizaDataRelativeToRangeInfo info = source.FindDataRelativeToTimestampRange(start, end);

            Assert.Equal(expected, info.ReleativeDataLocationToRange);
            Assert.Equal(previous, info.PreviousTimestampBeforeRange);
            Assert.Equal(next, info.NextTimestampAfterRange);
        }

        [Fact]
        public void AnEmptySourceHasNoData()
        {
            using var files = new DataFiles();
            using var manager = new DataSourceManager();
            // With no timestamps given, the file holds only its header, so no range can find data.
            IDataSourceInfo source = manager.OpenDataSource(files.Sampled("empty.ncs", 1));

            Assert.Equal(CyrizaRelativeDataLocationToRange.HasNoData, source.FindDataRelativeToTimestampRange(0, 100).ReleativeDataLocationToRange);
        }

        [Fact]
        public void OpensOneSubchannelOfRawDataAndOfATetrode()
        {
            using var files = new DataFiles();
            using var manager = new DataSourceManager();
            string raw = files.Sampled("Raw.nrd", 3, 1000, 7000);
            string tetrode = files.Sampled("TT1.ntt", 4, 2000);

            // Subchannel numbers start at 0, so 2 is the last of the raw file's three subchannels.
            IDataSourceInfo rawSubchannel = manager.OpenDataSource(raw, 2);
            IDataSourceInfo tetrodeSubchannel = manager.OpenDataSource(tetrode, 3);

            // Only the raw subchannel gets " AD n" added to its path; the tetrode keeps its plain
            // path.
            Assert.Equal(raw + " AD 2", rawSubchannel.AnnotatedFilePath);
            Assert.Equal(2, rawSubchannel.GetOpenedSubchannel());
            // Raw samples are timestamp/1000 + subchannel, so subchannel 2 at 1000 and 7000 gives
            // 3 and 9. The single tetrode record at 2000 gives 2 + 3 = 5 on subchannel 3.
            Assert.Equal(9f, rawSubchannel.GetMaxDataValue());
            Assert.Equal(tetrode, tetrodeSubchannel.AnnotatedFilePath);
            Assert.Equal(5f, tetrodeSubchannel.GetMaxDataValue());
            Assert.Equal(2, manager.OpenedDataSources.Count);
        }

        [Fact]
        public void FailedOpensReturnNullWithTheReason()
        {
            using var files = new DataFiles();
            using var manager = new DataSourceManager();
            // The header has no -EndHeader line.
            File.WriteAllText(files.Path("noend.ncs"), "-Units uV\n");

            Assert.Null(manager.OpenDataSource(files.Path("missing.ncs")));
            Assert.Contains("does not exist", manager.LastErrorMessage);
            Assert.Null(manager.OpenDataSource(files.Path("noend.ncs")));
            Assert.Contains("-EndHeader", manager.LastErrorMessage);
            Assert.Null(manager.OpenDataSource(files.Sampled("data.txt", 1, 10)));
            Assert.Equal(CyrizaDataTypeManaged.UNKNOWN_DATA, DataSourceManager.GetDataTypeFromPath("data.txt"));
            Assert.Contains("not known", manager.LastErrorMessage);
            // A file with two subchannels has only 0 and 1, so asking for subchannel 2 fails.
            Assert.Null(manager.OpenDataSource(files.Sampled("Raw.nrd", 2, 10), 2));
            Assert.Contains("no subchannel 2", manager.LastErrorMessage);
            // None of the failed opens leaves a source in the manager.
            Assert.Empty(manager.OpenedDataSources);
        }

        [Fact]
        public void APartialLastRecordIsLeftOutAndReportedAsAWarning()
        {
            using var files = new DataFiles();
            using var manager = new DataSourceManager();
            // An ncs record is an 8-byte timestamp and one short. The second timestamp has no
            // sample after it, so only one whole record is counted.
            string path = files.Write("cut.ncs", "", w => { w.Write(10UL); w.Write((short)1); w.Write(20UL); });
            IDataSourceInfo source = manager.OpenDataSource(path);
            var messages = new List<SystemMessage>();
            // The handler is added after the open, so the warning asserted below is raised only
            // when the scene takes the source.
            source.SystemMessageEvent += messages.Add;

            new D3DScene().AddDataSource(source);

            Assert.Equal(1UL, source.GetRecordCount());
            Assert.Equal(SystemMessageType.WarningMessage, Assert.Single(messages).MessageType);
            Assert.Contains("cut.ncs", messages[0].MessageText);
        }

        [Fact]
        public void TimeManagerFollowsOpenedAndClosedSources()
        {
            using var files = new DataFiles();
            using var manager = new DataSourceManager();
            // The time manager's earliest and latest bounds follow the set of open sources.
            TimeManager time = manager.TimeManagerObject;

            IDataSourceInfo first = manager.OpenDataSource(files.Sampled("a.ncs", 1, 1000000, 2000000));
            Assert.Equal(1000000UL, time.EarliestTimeWindowStartTimestamp);
            Assert.Equal(2000000UL, time.LatestTimeWindowEndTimestamp);
            Assert.Equal(1000000UL, time.StartTimeWindowTimestamp);

            IDataSourceInfo second = manager.OpenDataSource(files.Sampled("b.ncs", 1, 3000000, 9000000));
            Assert.Equal(9000000UL, time.LatestTimeWindowEndTimestamp);

            // With the first source gone, the earliest bound becomes 3000000, and the window start
            // moves up with it.
            manager.CloseDataSource(first);
            Assert.Equal(3000000UL, time.EarliestTimeWindowStartTimestamp);
            Assert.Equal(3000000UL, time.StartTimeWindowTimestamp);
            Assert.Same(second, Assert.Single(manager.OpenedDataSources));
        }

        [Fact]
        public void PlotInfoUnderAnXCoordinateAndTheYAxisMaxima()
        {
            using var files = new DataFiles();
            using var manager = new DataSourceManager();
            // Subchannel 1's samples are timestamp/1000 + 1: 11, 21, 31 and 41. The data maximum
            // is therefore 41.
            IDataSourceInfo source = manager.OpenDataSource(files.Sampled("Raw.nrd", 2, 10000, 20000, 30000, 40000), 1);
            var scene = new D3DScene();
            scene.AddDataSource(source);
            scene.SetSize(100, 200);
            scene.SetVisibleTime(20000, 40000);

            Assert.Equal(41f, scene.GetMaxYAxisValue());
            Assert.Equal(41f, scene.GetMaxVisibleYAxisValue());
            // Setting a visible maximum overrides the 41 taken from the data.
            scene.SetMaxVisibleYAxisValue(62f);
            Assert.Equal(62f, scene.GetMaxVisibleYAxisValue());
            Assert.Equal("uV", scene.GetDataUnitsString());

            MPlottedPointInfo point = Assert.Single(scene.GetPlotInfoAtXCoordinate(60));
            Assert.Equal(30000UL, point.DataTimestamp);
            Assert.Equal("31 uV", point.DataValueText);
            // The value 31 is half of the visible maximum 62 just set, so the expected Y of 50
            // depends on that maximum and not on 41.
            Assert.Equal(50.0, point.DataYCoordinate, 6);

            // The last sample is at 40000, so the window 41000 to 50000 holds nothing to show.
            scene.SetVisibleTime(41000, 50000);
            Assert.Empty(scene.GetPlotInfoAtXCoordinate(60));
        }

        [Fact]
        public void SplitsAFileAtTimestampsIntoPiecesThatOpenAgain()
        {
            using var files = new DataFiles();
            string path = files.Sampled("CSC1.ncs", 1, 100, 200, 300, 400, 500);
            string output = Directory.CreateDirectory(files.Path("out")).FullName;
            using var splitter = new MFileSplitter(output);

            // The split times are unsorted; in order they are 50, 250 and 400. The piece before 50
            // holds no record and gets no file, but it still takes the number 1. That is why the
            // names start at _2: 100-200, then 300, then 400-500.
            List<string> pieces = splitter.SplitFile(path, new ulong[] { 400, 250, 50 });

            Assert.Equal(new[] { "CSC1_2.ncs", "CSC1_3.ncs", "CSC1_4.ncs" }, pieces.Select(Path.GetFileName));
            using var manager = new DataSourceManager();
            var ranges = pieces.Select(p => manager.OpenDataSource(p)).Select(s => (s.GetFirstTimestamp(), s.GetLastTimestamp(), s.GetDataUnits()));
            // Each piece keeps the source header, so it reopens with its units.
            Assert.Equal(new[] { (100UL, 200UL, "uV"), (300UL, 300UL, "uV"), (400UL, 500UL, "uV") }, ranges);
            Assert.Throws<IOException>(() => splitter.SplitFile(files.Path("missing.ncs"), new ulong[0]));
        }
    }
}
