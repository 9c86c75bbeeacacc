namespace Calmeno.IO
{
    /// <summary>
    /// Tags mark which cell follows in the file; top-level blocks use 1–5, and each block's fields
    /// occupy their own numeric range.
    /// </summary>
    public enum HeaderBlockType : ushort
    {
        ///<summary>Нет такой ячейки: the code HeaderBlockConverter gives for an unknown byte.</summary>
        NaN = 0x00,
        ///<summary>Определяет следующую ячейку как HEADER_FILE.</summary>
        HeaderFile = 0x01,
        ///<summary>Определяет следующую ячейку как BLOCK_ACTIVEOBJECTS.</summary>
        AciveObject = 0x02,
        ///<summary>Определяет следующую ячейку как BLOCK_SCENARIOS.</summary>
        Scenario = 0x03,
        ///<summary>Определяет следующую ячейку как BLOCK_VIDEOFILES.</summary>
        Video = 0x04,
        ///<summary>Определяет следующую ячейку как OTHERDATA_BLOCK.</summary>
        OtherData = 0x05,

        /*Состояние блоков для активных объектов*/
        AciveObject_ID = 1001,
        /// <summary>
        /// Active object field tags run from 1001 upward but are not contiguous by group; later
        /// additions take the next free number.
        /// </summary>
        AciveObject_NAME = 1002,
        AciveObject_DESCRIPTION = 1003,
        AciveObject_LINK_TYPE = 1004,
        AciveObject_LINK_VALUE = 1005,
        AciveObject_LINK_OPTIONS = 1006,
        AciveObject_POPUP = 1007,
        AciveObject_SIDEBAR = 1008,
        /// <summary>
        /// Hidden-object tag sits at 1043, out of order, so readers must match by value rather than
        /// by position.
        /// </summary>
        AciveObject_HIDDEN_OBJECT = 1043,
        AciveObject_HIDE_TOOLTIP = 1049,
        AciveObject_Pause = 1009,

        /*Состояние блоков для  ActiveObject.LinkOption.Popup*/
        AciveObject_POPUP_ShowType = 1010,
        /// <summary>
        /// Popup tags 1010–1017 overlap no other group; more popup fields appear further down at
        /// 1034, 1037, 1038, 1041 and 1044.
        /// </summary>
        AciveObject_POPUP_Type = 1011,
        AciveObject_POPUP_LeftTop_X = 1012,
        AciveObject_POPUP_LeftTop_Y = 1013,
        AciveObject_POPUP_Width = 1014,
        AciveObject_POPUP_Height = 1015,
        AciveObject_POPUP_Anchor_X = 1016,
        AciveObject_POPUP_Anchor_Y = 1017,

        /*Состояние блоков для ActiveObject.LinkOption.Sidebar*/
        AciveObject_SIDEBAR_ShowType = 1018,
        /// <summary>
        /// Sidebar fields also continue at 1031–1033 and 1039, so one group's tags are spread
        /// across the enum.
        /// </summary>
        AciveObject_SIDEBAR_SidebarLocation = 1019,
        AciveObject_SIDEBAR_SidebarSize = 1020,
        AciveObject_SIDEBAR_SidebarSizeType = 1021,
        AciveObject_SIDEBAR_NoScrolling = 1042,
        AciveObject_SIDEBAR_DisplayTime = 1045,

        /*Состояние блоков для ActiveObject.linkOption.PictureShow*/
        AciveObject_PICTURE = 1022,
        /// <summary>
        /// Picture fields 1022–1027, then 1046 and 1048 added later.
        /// </summary>
        AciveObject_PICTURE_ShowType = 1023,
        AciveObject_PICTURE_Width = 1024,
        AciveObject_PICTURE_Height = 1025,
        AciveObject_PICTURE_Position_X = 1026,
        AciveObject_PICTURE_Position_Y = 1027,
        AciveObject_PICTURE_DisplayTime = 1046,
        AciveObject_PICTURE_CloseButton = 1048,

        /*Состояние блоков для ActiveObject.Picture*/
        AciveObject_MousePicture = 1028,

        /*Состояние блоков для AciveObjectVideoLink*/
        AciveObject_LinkInPopup = 1029,
        AciveObject_LinkInSidebar = 1030,

        /*Состояние блоков для  ActiveObject.LinkOption.Sidebar*/
        AciveObject_SIDEBAR_SidebarTransparency = 1031,
        AciveObject_SIDEBAR_CloseButtom = 1032,
        AciveObject_SIDEBAR_Splitter = 1033,
        AciveObject_POPUP_CloseButtom = 1034,
        AciveObject_MousePicture_HotShotX = 1035,
        AciveObject_MousePicture_HotShotY = 1036,
        AciveObject_POPUP_SizeType = 1037,
        AciveObject_POPUP_Color = 1038,
        AciveObject_POPUP_NoScrolling = 1041,
        AciveObject_POPUP_DisplayTime = 1044,
        AciveObject_SIDEBAR_Color = 1039,
        /// <summary>
        /// 1040 is the highest value in its run; 1041–1049 are used above, so new active object
        /// tags must skip them.
        /// </summary>
        AciveObject_IsEternal = 1040,

        /*Состояние блоков для Сценарии*/
        Scenario_ID = 5001,
        Scenario_NAME = 5002,
        Scenario_DESCRIPTION = 5003,
        Scenario_STARTVIDEOFILE_ID = 5004,
        Scenario_STARTFRAME = 5005,
        Scenario_COMMANDS = 5006,

        /*Состояние блоков для сценарных команд*/
        ScenarioCommand_TYPE = 0x2711,
        /// <summary>
        /// Command tags are written in hex; 0x2711 equals 10001, placing them between scenario tags
        /// (5001+) and video tags (15001+).
        /// </summary>
        ScenarioCommand_FROM_VIDEOFILE_ID = 0x2712,
        ScenarioCommand_FROM_FRAME = 0x2713,
        ScenarioCommand_TO_VIDEOFILE_ID = 0x2714,
        ScenarioCommand_TO_FRAME = 0x2715,
        ScenarioCommand_TO_SPEED = 0x2716,
        ScenarioCommand_TO_DELEY = 0x2717,
        ScenarioCommand_TO_SCENARIO_ID = 0x2718,

        /*Состояние блоков для Видео файлов*/
        Video_ID = 15001,
        Video_URL = 15002,
        Video_DURATION_FRAMES = 15003,
        Video_DURATION_TIME = 15004,
        Video_FRAME_RATE = 15005,
        Video_WIDTH_PIX = 15006,
        Video_HEIGHT_PIX = 15007,
        Video_GRID_WIDTH = 15008,
        Video_GRID_HEIGHT = 15009,
        Video_GRID_SIZE_CALL = 15010,
        Video_FRAME_RLE_CODE = 15011,
    }

}
