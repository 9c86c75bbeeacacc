/*
 * Loads a project from the binary layout shared by formats 4.0.1 to 4.0.3 into an AvsProject. The
 * file holds a fixed header, a block of active objects, a block of scenarios, a block that is
 * skipped whole, and a block of videos with their markup frames. Each object, video, scenario and
 * command is a run of fields, and each field is a 2-byte type and a 4-byte length followed by its
 * payload, so unknown fields can be skipped by their length. Scenarios refer to videos, so the
 * scenario block is passed over on the first pass, its position is kept, and it is read after the
 * videos. Links from active objects and commands to scenarios go into two IdBuffer lists and are
 * resolved once every scenario exists. Progress is written to ProjectInfo.ProcessLoadOrSave as the
 * reading goes on.
 */
namespace Calmeno.IO
{
    using static Calmeno.Api.ApiHelper;
    using Calmeno.Editor.ViewModel;
    using Calmeno.Markup;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Media;
    using ScenarioCommands = Calmeno.Editor.ViewModel.ScenarioCommands;

    /// <summary>
    /// класс загрузки файлов формата 4.02
    /// </summary>
    public class ReaderFormat402
    {
        /// <summary>
        /// Uses a new ProjectInfo that is never handed back, so the caller gets no progress from
        /// this overload.
        /// </summary>
        public static AvsProject Reader(Stream stream)
        {
            return Reader(stream, new Editor.ViewModel.ProjectInfo());
        }
        /// <summary>
        /// Reads the stream as format 4.0.2. When projInfo is null the reading goes on the same
        /// way, but every progress update is skipped.
        /// </summary>
        public static AvsProject Reader(Stream stream, ProjectInfo projInfo)
        {
            return Reader(stream, projInfo, AvsFormatType.Format402);
        }

        /// <summary>
        /// Formats 4.0.1 and 4.0.3 share this layout. 4.0.1 keeps the pause, popup and sidebar
        /// behaviours only in the options flags and stores a marker without its object id; 4.0.3
        /// adds fields and stores sizes and positions as 4-byte floats.
        /// </summary>
        internal static AvsProject Reader(Stream stream, ProjectInfo projInfo, AvsFormatType format)
        {
            // Progress goes from 0 through 0.2, 0.3, 0.4 and 0.8 to 1. The 0.3, 0.4 and 0.8 steps
            // are set again for every video that has frame data.
            if (projInfo != null) projInfo.ProcessLoadOrSave = 0;

            AvsProject avs = new AvsProject();

            // The BinaryReader is never closed or disposed here, so the caller's stream stays
            // open. Position and Length are used directly on the stream, so it must be seekable or
            // those calls throw NotSupportedException.
            BinaryReader reader = new BinaryReader(stream);
            // This is the ID of the scenario that becomes avs.StartScenario. Every other scenario
            // goes into avs.Scenarios instead.
            uint id_current_scenario = 0;
            HeaderBlockType type;
            uint len;
            uint len1;
            uint len2;
            uint len3;
            // scenariosPosition keeps the start of the scenario list. endPosition keeps the place
            // just after the videos, so the reader can jump back to the scenarios and then forward
            // again.
            long scenariosPosition = 0;
            long endPosition = 0;
            // Scenario links can't be set while they are read, because objects come before
            // scenarios and a command may name a scenario read later. Each holder and the scenario
            // ID it names are kept here and resolved at the end.
            List<IdBuffer> activeObjectsIDbuffer = new List<IdBuffer>();
            List<IdBuffer> scenarioIDbuffer = new List<IdBuffer>();
            // The leading header values are read only to move past them. Their fixed sizes must
            // match the layout exactly, because every later read depends on this offset.
            reader.ReadByte(); reader.ReadByte(); reader.ReadInt32();
            byte[] dataversion = new byte[3];
            dataversion = reader.ReadBytes(3);
            reader.ReadInt32();
            // Authors and description are fixed-width UTF-8 fields of 64 and 256 bytes. Trailing
            // NUL characters are trimmed off.
            byte[] arrAuthors = new byte[64];
            arrAuthors = reader.ReadBytes(64);
            avs.Authors = ToString(arrAuthors).TrimEnd('\0');
            byte[] arrDescriptions = new byte[256];
            arrDescriptions = reader.ReadBytes(256);
            avs.Descriptions = ToString(arrDescriptions).TrimEnd('\0');
            id_current_scenario = reader.ReadUInt32();
            // A project ID of zero leaves WebProjectId unset. Any other value is stored as its
            // decimal text, so 42 becomes "42".
            int projID = reader.ReadInt32();
            if (projID != 0)
                avs.WebProjectId = projID.ToString();
            // 12 more header bytes are skipped without being read.
            reader.ReadBytes(12);

            #region Создание AO
            // The block type and length are read only to move past them. The count of active
            // objects follows.
            type = (HeaderBlockType)reader.ReadUInt16();
            len = reader.ReadUInt32();
            int num = reader.ReadInt32();
            for (int j = 0; j < num; j++)
            {
                ActiveObject ao = null;
                // Each object starts with the total length of its fields, and fields are read
                // until the sum of their lengths reaches it. The sum counts only payload lengths,
                // not the 6-byte field headers, so with fields of 4 and 10 bytes a lenmax of 14
                // ends the loop after both.
                uint lenmax = reader.ReadUInt32();
                uint lentemp = 0;
                uint lenbytes = 0;

                while (lentemp < lenmax)
                {
                    type = (HeaderBlockType)reader.ReadUInt16();
                    lenbytes = reader.ReadUInt32();
                    lentemp += lenbytes;

                    switch (type)
                    {
                        // Every other case writes into ao, so the ID field has to come first in
                        // the object.
                        case HeaderBlockType.AciveObject_ID:
                            uint id = reader.ReadUInt32();
                            ao = ActiveObject.CreateSingle(id);
                            // 4.0.2 and 4.0.3 store a close button only when it is on.
                            if (format != AvsFormatType.Format401)
                                ao.PopupСloseButton = ao.SidebarСloseButton = false;
                            break;
                        case HeaderBlockType.AciveObject_NAME:
                            // ReadBlock reads the field's declared length, cut short if the stream
                            // ends first.
                            byte[] name = ReadBlock(reader, lenbytes);
                            ao.Title = ToString(name);
                            break;
                        case HeaderBlockType.AciveObject_DESCRIPTION:
                            byte[] description = ReadBlock(reader, lenbytes);
                            ao.Description = ToString(description);
                            break;
                        case HeaderBlockType.AciveObject_LINK_TYPE:
                            // The link type must come before the link value, because the value is
                            // read according to ao.Type.
                            ao.Type = (ActiveObjectLinkType)reader.ReadInt16();
                            break;
                        case HeaderBlockType.AciveObject_LINK_OPTIONS:
                            // The flags are read in every format to keep the stream in step. Only
                            // 4.0.1 takes behaviours from them, because later formats have
                            // separate fields for these.
                            ActiveObjectLinkOptions options = (ActiveObjectLinkOptions)reader.ReadUInt16();
                            if (format == AvsFormatType.Format401)
                                SetBehaviours(ao, options);
                            break;
                        case HeaderBlockType.AciveObject_LINK_VALUE:
                            byte[] value = ReadBlock(reader, lenbytes);
                            string strvalue = ToString(value);
                            switch (ao.Type)
                            {
                                case ActiveObjectLinkType.Empty:
                                    break;

                                case ActiveObjectLinkType.Web:
                                case ActiveObjectLinkType.Avs:
                                    // Web and Avs links keep the value as URL text.
                                    ao.URL = strvalue;
                                    break;

                                case ActiveObjectLinkType.Scenario:
                                    // A scenario link holds the scenario ID as decimal text, and
                                    // text that isn't a number gives 0. The ID goes into the
                                    // buffer because the scenario is read later.
                                    try
                                    {
                                        id = Convert.ToUInt32(strvalue);
                                    }
                                    catch (FormatException error)
                                    {
                                        id = 0;
                                    }
                                    // Записать в буфер связь с ID сценария
                                    activeObjectsIDbuffer.Add(new IdBuffer(ao, id));
                                    break;

                                case ActiveObjectLinkType.Streaming:
                                    break;

                                case ActiveObjectLinkType.Frame:
                                    // A frame link holds the target frame number as decimal text.
                                    // Text that isn't a number gives frame 0.
                                    uint value2 = 0;
                                    try
                                    {
                                        value2 = Convert.ToUInt32(strvalue);
                                    }
                                    catch (FormatException error)
                                    {
                                        value2 = 0;
                                    }
                                    ao.ToFrameNumber = value2;
                                    break;
                            }
                            break;
                        case HeaderBlockType.AciveObject_IsEternal:
                            ao.IsEternal = reader.ReadBoolean();
                            break;
                        case HeaderBlockType.AciveObject_POPUP:
                            byte[] popup = ReadBlock(reader, lenbytes);
                            ao.PopupContent = ToString(popup);
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR:
                            byte[] sidebar = ReadBlock(reader, lenbytes);
                            ao.SidebarContent = ToString(sidebar);
                            break;
                        case HeaderBlockType.AciveObject_Pause:
                            // One-byte enum fields are cast straight from the byte, and no range
                            // check is done.
                            ao.PauseMouseBehaviour = (EnableBehaviour)reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_POPUP_ShowType:
                            ao.PopupBehaviour = (EnableBehaviour)reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_POPUP_Type:
                            ao.PopupType = (Editor.ViewModel.ActiveObjectPopupType)reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_POPUP_LeftTop_X:
                            // The width of this value comes from the field length: 4 bytes are
                            // read as a float in 4.0.3, and anything else as a 16-bit integer.
                            ao.PopupLeftTopX = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_POPUP_LeftTop_Y:
                            ao.PopupLeftTopY = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_POPUP_Width:
                            ao.PopupWidth = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_POPUP_Height:
                            ao.PopupHeight = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_POPUP_Anchor_X:
                            ao.PopupAnchorX = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_POPUP_Anchor_Y:
                            ao.PopupAnchorY = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_POPUP_CloseButtom:
                            ao.PopupСloseButton = reader.ReadBoolean();
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_ShowType:
                            ao.SidebarBehaviour = (Editor.ViewModel.EnableBehaviour)reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_SidebarLocation:
                            ao.SidebarLocation = (ActiveObjectSidebarLocation)reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_SidebarSize:
                            ao.SidebarSize = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_SidebarSizeType:
                            ao.SidebarSizeType = (Editor.ViewModel.VisualObjectSizeType)reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_SidebarTransparency:
                            ao.SidebarTransparency = reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_CloseButtom:
                            ao.SidebarСloseButton = reader.ReadBoolean();
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_Splitter:
                            ao.SidebarSplitter = reader.ReadBoolean();
                            break;
                        case HeaderBlockType.AciveObject_PICTURE:
                            byte[] picture = ReadBlock(reader, lenbytes);
                            ao.PictureContent = ToString(picture);
                            break;
                        case HeaderBlockType.AciveObject_PICTURE_ShowType:
                            ao.PictureBehaviour = (EnableBehaviour)reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_PICTURE_Width:
                            ao.PictureWidth = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_PICTURE_Height:
                            ao.PictureHeight = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_PICTURE_Position_X:
                            ao.PicturePosX = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_PICTURE_Position_Y:
                            ao.PicturePosY = ReadSize(reader, lenbytes);
                            break;
                        case HeaderBlockType.AciveObject_MousePicture:
                            byte[] mousePicture = ReadBlock(reader, lenbytes);
                            ao.MousePicture = ToString(mousePicture);
                            break;
                        case HeaderBlockType.AciveObject_MousePicture_HotShotX:
                            ao.MousePictureHotShotX = reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_MousePicture_HotShotY:
                            ao.MousePictureHotShotY = reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_LinkInPopup:
                            // LinkInPopupType follows the flag: true gives Link and false gives
                            // Content. The sidebar pair below works the same way.
                            ao.LinkInPopup = reader.ReadBoolean();
                            if (ao.LinkInPopup)
                                ao.LinkInPopupType = ContentLinkType.Link;
                            else
                                ao.LinkInPopupType = ContentLinkType.Content;
                            break;
                        case HeaderBlockType.AciveObject_LinkInSidebar:
                            ao.LinkInSidebar = reader.ReadBoolean();
                            if (ao.LinkInSidebar)
                                ao.LinkInSidebarType = ContentLinkType.Link;
                            else
                                ao.LinkInSidebarType = ContentLinkType.Content;
                            break;
                        case HeaderBlockType.AciveObject_POPUP_SizeType:
                            ao.PopupSizeType = (Editor.ViewModel.VisualObjectSizeType)reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_POPUP_Color:
                            // Colours are stored as three bytes in R, G, B order with no alpha, so
                            // alpha is set to 255, fully opaque.
                            byte R_popup = reader.ReadByte();
                            byte G_popup = reader.ReadByte();
                            byte B_popup = reader.ReadByte();
                            ao.PopupColor = new Color() { R = R_popup, G = G_popup, B = B_popup, A = (byte)255 };
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_Color:
                            byte R_sidebar = reader.ReadByte();
                            byte G_sidebar = reader.ReadByte();
                            byte B_sidebar = reader.ReadByte();
                            ao.SidebarColor = new Color() { R = R_sidebar, G = G_sidebar, B = B_sidebar, A = (byte)255 };
                            break;
                        case HeaderBlockType.AciveObject_HIDDEN_OBJECT:
                            ao.IsHiddenObject = reader.ReadBoolean();
                            break;
                        case HeaderBlockType.AciveObject_HIDE_TOOLTIP:
                            ao.HideTooltip = reader.ReadBoolean();
                            break;
                        case HeaderBlockType.AciveObject_POPUP_NoScrolling:
                            ao.PopupNoScrolling = reader.ReadBoolean();
                            break;
                        case HeaderBlockType.AciveObject_POPUP_DisplayTime:
                            ao.PopupDisplayTime = reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_NoScrolling:
                            ao.SidebarNoScrolling = reader.ReadBoolean();
                            break;
                        case HeaderBlockType.AciveObject_SIDEBAR_DisplayTime:
                            ao.SidebarDisplayTime = reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_PICTURE_DisplayTime:
                            ao.PictureDisplayTime = reader.ReadByte();
                            break;
                        case HeaderBlockType.AciveObject_PICTURE_CloseButton:
                            ao.PictureСloseButton = reader.ReadBoolean();
                            break;
                        default:
                            // A field this reader doesn't know: skip it by its length.
                            reader.BaseStream.Position += lenbytes;
                            break;
                    }
                }
                // If lenmax is 0, no field is read and ao stays null, and that null is added as it
                // is.
                avs.ActiveObjects.Add(ao);
            }
            #endregion

            #region Прогресс 0,2
            if (projInfo != null) projInfo.ProcessLoadOrSave = 0.2f;
            #endregion

            #region Создание Скенариев
            // Scenarios need the videos, which come later in the file. So only the start of the
            // scenario list is noted here, and the block is jumped over by its length.
            type = (HeaderBlockType)reader.ReadUInt16();
            len1 = reader.ReadUInt32();
            scenariosPosition = reader.BaseStream.Position;
            // пропу скание блока скенариев
            reader.BaseStream.Position = reader.BaseStream.Position + len1;
            #endregion

            #region Создание Видеофайлов
            // This block is skipped whole by its length, and nothing in it is read.
            type = (HeaderBlockType)reader.ReadUInt16();
            len2 = reader.ReadUInt32();
            reader.BaseStream.Position = reader.BaseStream.Position + len2;
            #endregion

            #region Создание Разметки
            // The markup block holds the videos. It has a count, then for each video a total field
            // length and its fields, summed the same way as for active objects.
            type = (HeaderBlockType)reader.ReadUInt16();
            len3 = reader.ReadUInt32();
            int numvideo = reader.ReadInt32();
            for (int jj = 0; jj < numvideo; jj++)
            {
                VideoFile video = null;
                uint lenmax = reader.ReadUInt32();
                uint lentemp = 0;
                uint lenbytes = 0;
                while (lentemp < lenmax)
                {
                    // If the field type can't be read, for example at the end of the stream, the
                    // loop for this video stops and the fields already read are kept.
                    try
                    {
                        type = (HeaderBlockType)reader.ReadUInt16();
                    }
                    catch
                    {
                        break;
                    }
                    lenbytes = reader.ReadUInt32();
                    lentemp += lenbytes;
                    switch (type)
                    {
                        case HeaderBlockType.Video_ID:
                            // The other cases write into video, so the ID field has to come first.
                            uint id = reader.ReadUInt32();
                            video = new VideoFile(id);
                            break;
                        case HeaderBlockType.Video_URL:
                            byte[] url = ReadBlock(reader, lenbytes);
                            // The stored text is passed through UriResolver.ResolveUri before it
                            // becomes the video's Uri.
                            video.Uri = UriResolver.ResolveUri(ToString(url));
                            break;
                        case HeaderBlockType.Video_DURATION_FRAMES:
                            video.DurationFrames = reader.ReadUInt32();
                            break;
                        case HeaderBlockType.Video_DURATION_TIME:
                            // dur is taken as TimeSpan ticks of 100 ns each, so 10,000,000 is one
                            // second.
                            UInt32 dur = reader.ReadUInt32();
                            // Duration's setter counts the frames at the rate read so far (25
                            // until the rate follows): keep the count the file holds.
                            ulong durationFrames = video.DurationFrames;
                            video.Duration = new TimeSpan(dur);
                            video.DurationFrames = durationFrames;
                            break;
                        case HeaderBlockType.Video_FRAME_RATE:
                            // The frame rate is stored as a 4-byte float and widened to double.
                            video.FrameRate = (double)reader.ReadSingle();
                            break;
                        case HeaderBlockType.Video_WIDTH_PIX:
                            video.VideoWidth = reader.ReadUInt32();
                            break;
                        case HeaderBlockType.Video_HEIGHT_PIX:
                            video.VideoHeight = reader.ReadUInt32();
                            break;
                        case HeaderBlockType.Video_GRID_WIDTH:
                            // Grid width and height are read only to move past them, and their
                            // values are not kept.
                            UInt16 gridw = reader.ReadUInt16();
                            break;
                        case HeaderBlockType.Video_GRID_HEIGHT:
                            UInt16 gridh = reader.ReadUInt16();
                            break;
                        case HeaderBlockType.Video_GRID_SIZE_CALL:
                            video.CellSize = reader.ReadByte();
                            break;
                        case HeaderBlockType.Video_FRAME_RLE_CODE:
                            // Each entry covers CountVideoFrames frames from StartVideoFrame, with
                            // its markers and object maps. The entries are collected in
                            // coderframes and given to CodingMarkupFrames.DeCoding, whose result
                            // becomes video.Frames.
                            int numframedata = reader.ReadInt32();
                            FrameList coderframes = new FrameList();

                            #region Прогресс 0.3
                            if (projInfo != null) projInfo.ProcessLoadOrSave = 0.3f;
                            #endregion

                            #region Чтения RLE кадров
                            for (int i = 0; i < numframedata; i++)
                            {
                                Frame frame = new Frame();
                                frame.StartVideoFrame = reader.ReadUInt32();
                                // The count is read as a signed 32-bit value and then cast, so -1
                                // would become 4294967295.
                                frame.CountVideoFrames = (uint)reader.ReadInt32();
                                #region Кодирование отдельного кадра
                                int nummarkers = reader.ReadInt32();
                                for (int j = 0; j < nummarkers; j++)
                                {
                                    Marker marker = new Marker();
                                    // Each marker holds a 16-bit X and Y, plus a 16-bit object id
                                    // from 4.0.2 on.
                                    marker.X = reader.ReadUInt16();
                                    marker.Y = reader.ReadUInt16();
                                    // 4.0.1 stores a marker without the id of its object.
                                    if (format != AvsFormatType.Format401)
                                        marker.IdActiveObject = reader.ReadInt16();
                                    frame.ObjectMapList.Markers.Add(marker);
                                }
                                #endregion
                                int nummaps = reader.ReadInt32();
                                // Each object map has its object ID, a start point and a bounding
                                // box of minimum and maximum coordinates, then a count of blocks
                                // and the blocks.
                                for (int j = 0; j < nummaps; j++)
                                {
                                    ObjectMap map = new ObjectMap();
                                    map.ObjectId = reader.ReadUInt32();
                                    map.StartX = reader.ReadUInt16();
                                    map.StartY = reader.ReadUInt16();
                                    map.MinX = reader.ReadUInt16();
                                    map.MinY = reader.ReadUInt16();
                                    map.MaxX = reader.ReadUInt16();
                                    map.MaxY = reader.ReadUInt16();
                                    int numblocks = reader.ReadInt32();
                                    for (int k = 0; k < numblocks; k++)
                                    {
                                        MarkupBlock block = new MarkupBlock();
                                        block.Start = reader.ReadUInt16();
                                        // A block whose Start equals MarkupBlock.EmptyBlock has no
                                        // End in the file. Blocks are therefore 2 or 4 bytes long,
                                        // and reading an End for an empty block would shift every
                                        // later read.
                                        if (block.Start != MarkupBlock.EmptyBlock)
                                        {
                                            block.End = reader.ReadUInt16();
                                        }
                                        map.Map.Add(block);
                                    }
                                    frame.ObjectMapList.Add(map.ObjectId, map);
                                }
                                coderframes.Add(frame);
                            }
                            #endregion

                            #region Прогресс 0.4
                            if (projInfo != null) projInfo.ProcessLoadOrSave = 0.4f;
                            #endregion

                            video.Frames = CodingMarkupFrames.DeCoding(coderframes);

                            #region Прогресс 0.8
                            if (projInfo != null) projInfo.ProcessLoadOrSave = 0.8f;
                            #endregion

                            // The first decoded frame is selected when there is one. An empty
                            // frame list leaves the selection as it is.
                            if (video.Frames.Count > 0)
                            {
                                video.Frames.SelectedItem = video.Frames[0];
                            }
                            break;
                        default:
                            reader.BaseStream.Position += lenbytes;
                            break;
                    }
                }
                // A video with no ID field stays null and is left out of avs.Videos.
                if (video != null)
                    avs.Videos.Add(video);
            }
            #endregion

            #region Создание Скенариев
            // This marks the end of the markup block. The stream is set back here once the
            // scenarios are read.
            endPosition = reader.BaseStream.Position;
            // позиция на начало скенариев
            reader.BaseStream.Position = scenariosPosition;
            // Scenarios use the same layout as the other lists: a count, then for each scenario a
            // total field length and its fields.
            int numScenario = reader.ReadInt32();
            for (int ii = 0; ii < numScenario; ii++)
            {
                Scenario scenario = null;
                uint lenmax = reader.ReadUInt32();
                uint lentemp = 0;
                uint lenbytes = 0;
                while (lentemp < lenmax)
                {
                    type = (HeaderBlockType)reader.ReadUInt16();
                    lenbytes = reader.ReadUInt32();
                    lentemp += lenbytes;
                    switch (type)
                    {
                        case HeaderBlockType.Scenario_ID:
                            uint id = reader.ReadUInt32();
                            scenario = new Scenario(id);
                            break;
                        case HeaderBlockType.Scenario_NAME:
                            byte[] name = ReadBlock(reader, lenbytes);
                            scenario.Name = ToString(name);
                            break;
                        case HeaderBlockType.Scenario_DESCRIPTION:
                            byte[] description = ReadBlock(reader, lenbytes);
                            scenario.Description = ToString(description);
                            break;
                        case HeaderBlockType.Scenario_STARTVIDEOFILE_ID:
                            uint idv = reader.ReadUInt32();
                            // avs.Videos is complete by now, so the start video is looked up at
                            // once. An unknown ID gives null.
                            scenario.FirstFile = GetVideo(idv, avs);
                            break;
                        case HeaderBlockType.Scenario_STARTFRAME:
                            scenario.FirstFrame = reader.ReadUInt32();
                            break;
                        case HeaderBlockType.Scenario_COMMANDS:
                            int numCommands = reader.ReadInt32();
                            for (int jj = 0; jj < numCommands; jj++)
                            {
                                ScenarioCommands.ScenarioCommand command = null;
                                // A command's total length is a 2-byte value, unlike the 4-byte
                                // totals of objects, videos and scenarios. Its fields still have
                                // 4-byte lengths and are summed the same way.
                                uint lenmaxCom = reader.ReadUInt16();
                                uint lentempCom = 0;
                                uint lenbytesCom = 0;
                                while (lentempCom < lenmaxCom)
                                {
                                    HeaderBlockType typeCom = (HeaderBlockType)reader.ReadUInt16();
                                    lenbytesCom = reader.ReadUInt32();
                                    lentempCom += lenbytesCom;
                                    switch (typeCom)
                                    {
                                        case HeaderBlockType.ScenarioCommand_TYPE:
                                            // The other fields write into command, so the type
                                            // field has to come first. A type byte not listed here
                                            // leaves command null.
                                            switch ((ScenarioCommands.ScenarioCommandType)reader.ReadByte())
                                            {
                                                case ScenarioCommands.ScenarioCommandType.PlayFile:
                                                    command = new ScenarioCommands.PlayFileCommand(scenario);
                                                    break;
                                                case ScenarioCommands.ScenarioCommandType.PlayCycle:
                                                    command = new ScenarioCommands.PlayCycleCommand(scenario);
                                                    break;
                                                case ScenarioCommands.ScenarioCommandType.Pause:
                                                    command = new ScenarioCommands.PauseCommand(scenario);
                                                    break;
                                                case ScenarioCommands.ScenarioCommandType.ExecScenario:
                                                    command = new ScenarioCommands.ExecuteScenarioCommand(scenario);
                                                    break;
                                                case ScenarioCommands.ScenarioCommandType.PlaySpeed:
                                                    command = new ScenarioCommands.PlaySpeedCommand(scenario);
                                                    break;
                                                case ScenarioCommands.ScenarioCommandType.PlayStop:
                                                    command = new ScenarioCommands.PlayStopCommand(scenario);
                                                    break;
                                                case ScenarioCommands.ScenarioCommandType.SoundOff:
                                                    command = new ScenarioCommands.SoundOffCommand(scenario);
                                                    break;
                                                case ScenarioCommands.ScenarioCommandType.SoundOn:
                                                    command = new ScenarioCommands.SoundOnCommand(scenario);
                                                    break;
                                            }
                                            break;
                                        case HeaderBlockType.ScenarioCommand_FROM_VIDEOFILE_ID:
                                            uint idfromvideos = reader.ReadUInt32();
                                            command.VideoFile = GetVideo(idfromvideos, avs);
                                            break;
                                        case HeaderBlockType.ScenarioCommand_FROM_FRAME:
                                            command.ExecuteFrame = reader.ReadUInt32();
                                            break;
                                        case HeaderBlockType.ScenarioCommand_TO_VIDEOFILE_ID:
                                            uint idtovideos = reader.ReadUInt32();
                                            // The target file applies only to PlayFile and
                                            // PlayCycle. For other types the ID is read and then
                                            // dropped.
                                            if (command.Type == ScenarioCommands.ScenarioCommandType.PlayFile)
                                            {
                                                ((ScenarioCommands.PlayFileCommand)command).ToFile = GetVideo(idtovideos, avs);
                                            }
                                            if (command.Type == ScenarioCommands.ScenarioCommandType.PlayCycle)
                                            {
                                                ((ScenarioCommands.PlayCycleCommand)command).ToFile = GetVideo(idtovideos, avs);
                                            }
                                            break;
                                        case HeaderBlockType.ScenarioCommand_TO_FRAME:
                                            uint toframe = reader.ReadUInt32();
                                            // The target frame, like the target file, is kept only
                                            // by PlayFile and PlayCycle commands.
                                            if (command.Type == ScenarioCommands.ScenarioCommandType.PlayFile)
                                            {
                                                ((ScenarioCommands.PlayFileCommand)command).ToFrame = toframe;
                                            }
                                            if (command.Type == ScenarioCommands.ScenarioCommandType.PlayCycle)
                                            {
                                                ((ScenarioCommands.PlayCycleCommand)command).ToFrame = toframe;
                                            }
                                            break;
                                        case HeaderBlockType.ScenarioCommand_TO_SPEED:
                                            // The speed is a 4-byte float and is kept only by a
                                            // PlaySpeed command.
                                            float tospeed = reader.ReadSingle();
                                            if (command.Type == ScenarioCommands.ScenarioCommandType.PlaySpeed)
                                            {
                                                ((ScenarioCommands.PlaySpeedCommand)command).ToSpeed = tospeed;
                                            }
                                            break;
                                        case HeaderBlockType.ScenarioCommand_TO_DELEY:
                                            // The delay is a 16-bit value, read only when the
                                            // command is a Pause.
                                            if (command.Type == ScenarioCommands.ScenarioCommandType.Pause)
                                            {
                                                ((ScenarioCommands.PauseCommand)command).Delay = reader.ReadUInt16();
                                            }
                                            break;
                                        case HeaderBlockType.ScenarioCommand_TO_SCENARIO_ID:
                                            // The target scenario may come later in the file, so
                                            // its ID is buffered with the command and resolved
                                            // after every scenario is read.
                                            if (command.Type == ScenarioCommands.ScenarioCommandType.ExecScenario)
                                            {
                                                uint idscenario = reader.ReadUInt32();
                                                scenarioIDbuffer.Add(new IdBuffer(command, idscenario));
                                            }
                                            break;
                                        default:
                                            reader.BaseStream.Position += lenbytesCom;
                                            break;
                                    }
                                }
                                scenario.Commands.Add(command);
                            }
                            break;
                        default:
                            reader.BaseStream.Position += lenbytes;
                            break;
                    }
                }
                // The scenario whose ID matches the header's current scenario becomes
                // StartScenario and is not added to avs.Scenarios.
                if (id_current_scenario == scenario.ID)
                {
                    avs.StartScenario = scenario;
                }
                else
                {
                    avs.Scenarios.Add(scenario);
                }
            }
            #endregion

            // The stream is left just after the markup block, not at the end of the scenario list.
            reader.BaseStream.Position = endPosition;
            // Every scenario exists now, so the buffered links are set. An ID with no match sets
            // the link to null.
            foreach (IdBuffer item in activeObjectsIDbuffer)
            {
                ((ActiveObject)item.Object).Scenario = GetScenario(item.Id, avs);
            }
            foreach (IdBuffer item in scenarioIDbuffer)
            {
                // Only ExecuteScenarioCommand holders are set, and this check guards the cast.
                if (item.Object is ScenarioCommands.ExecuteScenarioCommand)
                {
                    ((ScenarioCommands.ExecuteScenarioCommand)item.Object).ToScenario = GetScenario(item.Id, avs);
                }
            }
            // Progress reaches 1 only when the whole project has been read without an exception.
            if (projInfo != null) projInfo.ProcessLoadOrSave = 1f;
            return avs;
        }

        private static string ToString(byte[] inArray)
        {
            // Decodes the whole array as UTF-8. Unlike the header strings, any NUL characters are
            // kept.
            return Encoding.GetEncoding("utf-8").GetString(inArray, 0, inArray.Length);
        }

        /// <summary>
        /// Sizes and positions take 2 bytes (an integer) up to 4.0.2 and 4 bytes (a float) in 4.0.3.
        /// </summary>
        private static int ReadSize(BinaryReader reader, uint count)
        {
            // A field length of 4 reads a float and truncates it toward zero, so 12.7 becomes 12.
            // Any other length reads 2 bytes as an unsigned integer.
            if (count == 4)
                return (int)reader.ReadSingle();
            return reader.ReadUInt16();
        }

        /// <summary>
        /// Takes the pause, popup and sidebar behaviours and the link places from the options
        /// flags, the only place 4.0.1 keeps them.
        /// </summary>
        private static void SetBehaviours(ActiveObject ao, ActiveObjectLinkOptions options)
        {
            // Each pair is checked Click first, then Hover, so if both flags are set Hover wins.
            // If neither is set, the behaviour keeps its current value.
            if (options.HasFlag(ActiveObjectLinkOptions.PauseOnClick)) ao.PauseMouseBehaviour = EnableBehaviour.OnClick;
            if (options.HasFlag(ActiveObjectLinkOptions.PauseOnHover)) ao.PauseMouseBehaviour = EnableBehaviour.OnHover;
            if (options.HasFlag(ActiveObjectLinkOptions.PopupOnClick)) ao.PopupBehaviour = EnableBehaviour.OnClick;
            if (options.HasFlag(ActiveObjectLinkOptions.PopupOnHover)) ao.PopupBehaviour = EnableBehaviour.OnHover;
            if (options.HasFlag(ActiveObjectLinkOptions.SidebarOnClick)) ao.SidebarBehaviour = EnableBehaviour.OnClick;
            if (options.HasFlag(ActiveObjectLinkOptions.SidebarOnHover)) ao.SidebarBehaviour = EnableBehaviour.OnHover;
            // Unlike the behaviours, the two link flags are always assigned, so a cleared flag
            // sets false and Content.
            ao.LinkInPopup = options.HasFlag(ActiveObjectLinkOptions.LinkInPopup);
            ao.LinkInPopupType = ao.LinkInPopup ? ContentLinkType.Link : ContentLinkType.Content;
            ao.LinkInSidebar = options.HasFlag(ActiveObjectLinkOptions.LinkInSidebar);
            ao.LinkInSidebarType = ao.LinkInSidebar ? ContentLinkType.Link : ContentLinkType.Content;
        }

        private static byte[] ReadBlock(BinaryReader reader, uint count)
        {
            // Counts above int.MaxValue can't be passed to ReadBytes, so they throw. Otherwise the
            // count is cut to the bytes left, so a field claiming 100 bytes with 40 left returns
            // 40.
            if (count > int.MaxValue)
                throw new ArgumentOutOfRangeException("count");
            long available = reader.BaseStream.Length - reader.BaseStream.Position;
            // Skips by length can move Position past Length, which would make available negative.
            // Clamping it to 0 keeps ReadBytes from getting a negative count.
            if (available < 0) available = 0;
            return reader.ReadBytes((int)Math.Min((long)count, available));
        }

        private static VideoFile GetVideo(uint id, AvsProject avs)
        {
            // Returns the first video with this ID, or null. avs.Videos must already be filled,
            // which is why scenarios are read after the videos.
            IEnumerable<VideoFile> videos = avs.Videos.Where(videofile => videofile.ID == id);
            foreach (VideoFile video in videos)
            {
                return video;
            }
            return null;
        }

        private static Scenario GetScenario(uint id, AvsProject avs)
        {
            // avs.Scenarios is searched first, then StartScenario, because the start scenario is
            // kept out of that list.
            IEnumerable<Scenario> scenarios = avs.Scenarios.Where(scenario => scenario.ID == id);
            foreach (Scenario scenario in scenarios)
            {
                return scenario;
            }
            if (avs.StartScenario != null && avs.StartScenario.ID == id)
                return avs.StartScenario;
            return null;
        }
    }
}
