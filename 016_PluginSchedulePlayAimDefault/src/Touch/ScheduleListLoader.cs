/*
 * Builds a dictionary of observable ScheduleInfo lists, one per bundle key, when a schedule XML
 * file exists. Load checks the file, reads its /aim/schedules element and hands the schedule nodes
 * on. The entries themselves come from an AssembleScheduleFile built from a fixed language-code
 * map. Each of its bundles becomes one keyed list.
 */
using System.Collections.ObjectModel;
using System.Xml;
using IXTERIX.Scheduling;
using System.IO;
using System.Collections.Generic;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
	/// <summary>
	/// 予定データの読み込みクラス
	/// </summary>
	public class ScheduleListLoader
	{
        //種類ごとの予定一覧
		public static Dictionary<string, ObservableCollection<ScheduleInfo>> Load(string FilePath)
		{
			Dictionary<string, ObservableCollection<ScheduleInfo>> scheduleDic = new Dictionary<string, ObservableCollection<ScheduleInfo>>();


			XmlDocument xmlDoc = new XmlDocument();
			// A missing file returns an empty dictionary instead of throwing.
			if (File.Exists(FilePath))
			{
				xmlDoc.Load(FilePath);



				var rootNode = xmlDoc.SelectSingleNode("/aim/schedules");
				// If the file has no /aim/schedules element, rootNode is null and GetAttribute
				// throws.
				string type = ((XmlElement)rootNode).GetAttribute("type");



					scheduleDic = LoadFixedSchedule(xmlDoc.SelectNodes("/aim/schedules/schedule"));				


			}

			return scheduleDic;
		}


		/// <summary>
		/// 固定スケジュールを読み込みます
		/// </summary>
		/// <param name="nodes"></param>
		private static Dictionary<string, ObservableCollection<ScheduleInfo>> LoadFixedSchedule(XmlNodeList nodes)
		{
            Dictionary<string, ObservableCollection<ScheduleInfo>> scheduleDic = new Dictionary<string, ObservableCollection<ScheduleInfo>>();

            // Maps language codes to single characters; its only use here is the
            // AssembleScheduleFile constructor.
            var dic = new Dictionary<string, string>() {
                { "ja", "日" },
                { "en", "英" },
                { "zh", "中" },
                { "ko", "韓" }
            };

            AssembleScheduleFile loadData = LoadScheduleData(dic);

            // With no bundles, the empty dictionary is returned.
            if(loadData._scheduleOriginalData.Count > 0)
            {
                foreach (var bundle in loadData._scheduleOriginalData)
                {
                    ObservableCollection<ScheduleInfo> list = new ObservableCollection<ScheduleInfo>();

                    foreach (var item in bundle.Value)
                    {
                        // The business value fills both the business and fixed-business arguments,
                        // while the third argument is null and the seventh false.
                        ScheduleInfo info = new ScheduleInfo(
                                item._offset,//予定を作成した曜日
                                item._time,//タイマー予定の時刻
                                null,
                                item._lang,//言語
                                item._scriptkey,//予定実行スクリプトのキー
                                item._business,//業務
                                false,
                                item._repeat,//予定ごとのリピート設定
                                item._interval,
                                item._business//固定業務
                                );

                        list.Add(info);
                    }

                    // Indexer assignment replaces an earlier list on a repeated key rather than
                    // throwing.
                    scheduleDic[bundle.Key] = list;
                }
            }
            

            return scheduleDic;

        }

        /// <summary>
        /// スケジュールファイルから、RemoteControllerのスケジュールデータを作成する
        /// </summary>
        public static AssembleScheduleFile LoadScheduleData(Dictionary<string, string> langlist)
        {
            // Each call creates a new instance, so nothing is cached between loads.
            AssembleScheduleFile file = new AssembleScheduleFile(langlist);

            return file;
        }
    }
}
