/*
 * Groups property-only data types: display settings with colour codes and icon data URLs, a
 * response that carries task information, a task type entry, and user details with device data.
 * Only TorveliaInfo's constructor fills in defaults, taking them from shared ColorManager and
 * TorveliaManager values.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SkiaSharp;
using MinnanoMeishi;

namespace Torvelia
{
    public class TorveliaInfo
    {
        public string FooterColorCode { get; set; }

        public string OperatorBaloonColorCode { get; set; }

        public string UserBaloonColorCode { get; set; }

        public string BackgroundColorCode { get; set; }

        public string BackgroundDataUrl { get; set; }

        public string SendDataUrl { get; set; }

        public string PlusDataUrl { get; set; }

        public BasicInfo BasicInfo { get; set; } = new BasicInfo();


        /// <summary>
        /// Sets the colour codes and icon URLs from shared values, but leaves BackgroundDataUrl
        /// null until a caller assigns it.
        /// </summary>
        public TorveliaInfo()
        {
            FooterColorCode = ColorManager.MainColorStr;
            OperatorBaloonColorCode = ColorManager.WhiteStr;
            UserBaloonColorCode = ColorManager.MainColorStr;
            BackgroundColorCode = ColorManager.TorveliaBgColorStr;
            SendDataUrl = TorveliaManager.DataURL.SendIcon;
            PlusDataUrl = TorveliaManager.DataURL.PlusIcon;
        }
    }

    public class UserBasicInfoResponse : ResponseBase
    {
        /// <summary>
        /// The payload is typed as Torvelia.TaskInfo.
        /// </summary>
        public Torvelia.TaskInfo Data { get; set; }
    }

    public class TaskTypeList
    {
        public string TaskTypeId { get; set; }

        public string Name { get; set; }
    }

    public class UserBasicInfo
    {
        public string UserId { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Defaults to "1" when the caller does not assign it.
        /// </summary>
        public string Version { get; set; } = "1";

        public string DeviceToken { get; set; }
            
        public bool DisablePushNotification { get; set; }

        public DeviceInfo DeviceInfo { get; set; } = new DeviceInfo();

        /// <summary>
        /// This list starts null, unlike DeviceInfo, so callers must assign it before adding
        /// entries.
        /// </summary>
        public List<CustomInfoList> CustomInfoList { get; set; }
    }
}
