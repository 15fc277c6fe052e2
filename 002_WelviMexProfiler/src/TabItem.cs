/*
 * Pairs a tab title with its panel and an enabled flag, each settable later.
 */
namespace WelviMex.Profiler
{
	internal class TabItem
	{

		public TabItem(string title, ProfilerPanel panel)
		{
			Title = title;
			Panel = panel;
		}

		public string Title { get; set; }
		public ProfilerPanel Panel { get; set; }
		public bool Enabled { get; set; }
	}
}
