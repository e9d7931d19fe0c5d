/*
 * Models one row of the weekly time-slot grid and hosts that grid's tab page. A TimeInterval
 * covers whole hours from StartTime to EndTime and keeps an optional amount per weekday in seven
 * DayOfWeekSum entries, which the weekday properties expose as editable columns. Intersects
 * decides when two rows conflict. CreateControl builds the grid control and its controller
 * together, so it must run before LoadData.
 */
using Resto.BackApi.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.ComponentModel;

namespace LormeDor.Back.Plugins.PaymentIntegration
{
	public class TimeInterval
	{
		/// <summary>
		/// These are hidden from the grid columns but stay public, so they are still written to and
		/// read from the stored JSON.
		/// </summary>
		[Browsable(false)]
		public int StartTime { get; set; }
		[Browsable(false)]
		public int EndTime { get; set; }

		[DisplayName("Временной интервал")]
		[JsonIgnore]
		public string Interval
		{
			get
			{
				// An EndTime of 24 is shown as midnight, and a 0 to 24 slot gets the whole-day
				// label instead.
				if (EndTime == 24)
				{
					if (StartTime == 0)
					{
						return $"Весь день";
					}
					return $"{StartTime}:00 - 00:00";
				}
				return $"{StartTime}:00 - {EndTime}:00";
			}
		}
		/// <summary>
		/// Monday through Sunday read and write Schedule entries 0 to 6, and as grid columns they
		/// follow Interval in this order.
		/// </summary>
		[DisplayName("Понедельник")]
		public int? Monday
		{
			get
			{
				return Schedule[0].Sum;
			}
			set
			{
				Schedule[0].Sum = value;
			}
		}

		[DisplayName("Вторник")]
		public int? Tuesday
		{
			get
			{
				return Schedule[1].Sum;
			}
			set
			{
				Schedule[1].Sum = value;
			}
		}

		[DisplayName("Среда")]
		public int? Wednesday
		{
			get
			{
				return Schedule[2].Sum;
			}
			set
			{
				Schedule[2].Sum = value;
			}
		}

		[DisplayName("Четверг")]
		public int? Thursday
		{
			get
			{
				return Schedule[3].Sum;
			}
			set
			{
				Schedule[3].Sum = value;
			}
		}

		[DisplayName("Пятница")]
		public int? Friday
		{
			get
			{
				return Schedule[4].Sum;
			}
			set
			{
				Schedule[4].Sum = value;
			}
		}

		[DisplayName("Суббота")]
		public int? Saturday
		{
			get
			{
				return Schedule[5].Sum;
			}
			set
			{
				Schedule[5].Sum = value;
			}
		}

		[DisplayName("Воскресенье")]
		public int? Sunday
		{
			get
			{
				return Schedule[6].Sum;
			}
			set
			{
				Schedule[6].Sum = value;
			}
		}
		/// <summary>
		/// Slots are half-open, so 8-12 and 12-16 never conflict. Overlapping hours only count when
		/// both rows hold an amount on the same day, so 8-12 with a Monday amount and 10-14 with
		/// only a Tuesday amount do not intersect.
		/// </summary>
		public bool Intersects(TimeInterval interval)
		{
			if (interval.StartTime >= this.EndTime || interval.EndTime <= this.StartTime){
				return false;
			}
			for (int i = 0; i < 7; i++)
			{
				if (interval.Schedule[i].Sum.HasValue)
				{
					if (this.Schedule[i].Sum.HasValue)
					{
						return true;
					}	
				}
			}
			return false;
		}
		readonly List<DayOfWeekSum> Schedule = new List<DayOfWeekSum>(){
			new DayOfWeekSum(DayOfWeek.Monday),
			new DayOfWeekSum(DayOfWeek.Tuesday),
			new DayOfWeekSum(DayOfWeek.Wednesday),
			new DayOfWeekSum(DayOfWeek.Thursday),
			new DayOfWeekSum(DayOfWeek.Friday),
			new DayOfWeekSum(DayOfWeek.Saturday),
			new DayOfWeekSum(DayOfWeek.Sunday)
		};
		public TimeInterval(int from, int to){
			StartTime = from;
			EndTime = to;
		}
	}
	public class DayOfWeekSum
	{
		public DayOfWeek Day { get; set; }
		/// <summary>
		/// Null means no amount is set for that day, and that is the case Intersects skips.
		/// </summary>
		public int? Sum { get; set; }
		public DayOfWeekSum(DayOfWeek day, int? sum = null)
		{
			Day = day;
			Sum = sum;
		}
	}

	public class TimeIntervalsTabPage : PluginTabPageBase
	{
		private PaymentIntegrationContoller Controller;
		public TimeIntervalsTabPage() : base("Настройка времени")
		{
			
		}

		public override UserControl CreateControl()
		{
			var userControl = new TimeIntervalsUserControl();
			this.Controller = new PaymentIntegrationContoller(userControl);
			return userControl;
		}

		public override bool LoadData(UserControl control)
		{
			this.Controller.OnLoadData();
			return true;
		}

		public override string GetTabPageId()
		{
			return "Payment_Integration_Time_Intervals";
		}

		public override bool Closed(UserControl control)
		{
			return base.Closed(control);
		}
	}
}
