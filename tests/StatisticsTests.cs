/*
 * Drives the static StatCaller, which formats statistics records as tab-separated lines and writes
 * them to the URL it is given. Here that URL is a temporary file. The settings apply only after
 * ApplyParameters. With ShowConfirmDialog on, reports wait in ConfirmData until DoConfirm either
 * delivers them or drops them. StatObjClass raises OnLastReportFinished once for each delivered
 * batch.
 */
using System;
using System.IO;
using GSTATLib;
using Renvinix.Common.GStatistics;
using Xunit;

namespace Renvinix.Tests
{
	public class StatisticsTests
	{
		/// <summary>
		/// Each test instance has its own empty file, which serves as the report target.
		/// </summary>
		private readonly string m_sFile = Path.GetTempFileName();

		public StatisticsTests()
		{
			StatCaller.ShowConfirmDialog = false;
			// A file URI, so every delivered report is appended to m_sFile as one line.
			StatCaller.StatURL = new Uri(m_sFile).AbsoluteUri;
			StatCaller.Caller = "caller";
			StatCaller.ChannelID = "ch";
			StatCaller.ChannelVersion = "1.0";
			// Without this call none of the values above would take effect.
			StatCaller.ApplyParameters();
		}

		private string[] Lines()
		{
			return File.ReadAllLines(m_sFile);
		}

		/// <summary>
		/// A StatData kind that StatCaller does not know, so Send returns false and writes nothing.
		/// </summary>
		private class OtherStatData : StatData
		{
		}

		[Fact]
		public void SendWritesOneLineForEachKind()
		{
			StatCaller.ItemID = "item";
			StatCaller.SessionID = "s";
			StatCaller.ParentSessionID = "p";
			StatEventItems eventItems = new StatEventItems("p1", "s1", "ev");
			eventItems.Add("i1", "x");
			eventItems.Add("i2", null);
			StatItemEvents itemEvents = new StatItemEvents("p2", "s2", "it");
			itemEvents.Add("e1", "y");

			Assert.True(StatCaller.Send(new StatItemEvent("p0", "s0", "it0", "ev0", "extra")));
			// MinimalStatItemEvent takes its parent session, session and item from the ItemID,
			// SessionID and ParentSessionID set above.
			Assert.True(StatCaller.Send(new MinimalStatItemEvent("ev9", "more")));
			Assert.True(StatCaller.Send(eventItems));
			Assert.True(StatCaller.Send(itemEvents));
			Assert.False(StatCaller.Send(new OtherStatData()));

			// Every line starts with caller, channel ID and version, then parent session, session
			// and item or event. A list writes name=value pairs, and a null value gives an empty
			// right side, as in "i2=".
			Assert.Equal(new[] {
				"caller\tch\t1.0\tp0\ts0\tit0\tev0\textra",
				"caller\tch\t1.0\tp\ts\titem\tev9\tmore",
				"caller\tch\t1.0\tp1\ts1\tev\ti1=x\ti2=",
				"caller\tch\t1.0\tp2\ts2\tit\te1=y" }, Lines());
		}

		[Fact]
		public void SettingsTakeEffectOnlyAfterApplyParameters()
		{
			// The new caller is stored but not used until ApplyParameters, so the first line still
			// begins with "caller".
			StatCaller.Caller = "later";
			StatCaller.Send(new StatItemEvent("p", "s", "i", "e", "x"));
			StatCaller.ApplyParameters();
			StatCaller.Send(new StatItemEvent("p", "s", "i", "e", "x"));

			Assert.StartsWith("caller\t", Lines()[0]);
			Assert.StartsWith("later\t", Lines()[1]);
		}

		[Fact]
		public void ConfirmationDeliversOrDropsWaitingReports()
		{
			StatCaller.ShowConfirmDialog = true;
			StatCaller.Send(new StatItemEvent("p", "s", "i", "dropped", "x"));
			// Setting DoConfirm to false drops the waiting "dropped" report, so only e1 and e2 are
			// left waiting.
			StatCaller.DoConfirm = false;
			StatCaller.Send(new StatItemEvent("p", "s", "i", "e1", "x"));
			StatCaller.Send(new StatItemEvent("p", "s", "i", "e2", "x"));

			Assert.True(StatCaller.ShowConfirmDialog);
			Assert.Empty(Lines());
			// Waiting reports are joined by Environment.NewLine, and nothing reaches the file
			// before confirmation.
			Assert.Equal("caller\tch\t1.0\tp\ts\ti\te1\tx" + Environment.NewLine + "caller\tch\t1.0\tp\ts\ti\te2\tx", StatCaller.ConfirmData);

			// Setting DoConfirm to true delivers both waiting reports and empties ConfirmData.
			StatCaller.DoConfirm = true;

			Assert.Equal(2, Lines().Length);
			Assert.Equal("", StatCaller.ConfirmData);
		}

		[Fact]
		public void LastReportFinishedComesOnceForEachDeliveredBatchUntilRemoved()
		{
			StatObjClass stat = new StatObjClass();
			int iCalls = 0;
			_IStatObjEvents_OnLastReportFinishedEventHandler handler = delegate { iCalls++; };
			stat.OnLastReportFinished += handler;

			StatCaller.ShowConfirmDialog = true;
			StatCaller.Send(new StatItemEvent("p", "s", "i", "e1", "x"));
			StatCaller.Send(new StatItemEvent("p", "s", "i", "e2", "x"));
			// e1 and e2 are delivered together as one batch, which gives one call. e3 goes
			// straight out, which gives a second call, so the count is 2.
			StatCaller.DoConfirm = true;
			StatCaller.ShowConfirmDialog = false;
			StatCaller.Send(new StatItemEvent("p", "s", "i", "e3", "x"));
			Assert.Equal(2, iCalls);

			stat.OnLastReportFinished -= handler;
			// The handler has been removed, so this delivery leaves the count at 2.
			StatCaller.Send(new StatItemEvent("p", "s", "i", "e4", "x"));
			Assert.Equal(2, iCalls);
		}
	}
}
