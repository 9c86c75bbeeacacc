/*
 * Serializes an AvsProject into a binary stream. The stream gets a fixed-size header, then tagged
 * sections for active objects, scenarios, an other-data stub and videos with their coded markup
 * frames, then a trailing integer. Most fields are a 2-byte tag, a 4-byte length and the payload.
 * Each section and many nested records start with a length that is written as zero and
 * back-patched by seeking, so the stream must support seeking. lengthAll is reset and reused for
 * each section, alongside per-record counters (lenBlockAll, lenAddBlocs, lenCommands, lenHData),
 * and progress is reported through ProjectInfo.ProcessLoadOrSave from 0 to 1.
 */
using System;
using Calmeno.Api;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Markup;
using System.Text;

namespace Calmeno.IO
{
    /// <summary>
    /// Has no fields; all state lives in locals of Writer and in the stream position, apart from
    /// the static AvsProject.CurrentProject read while writing scenarios.
    /// </summary>
    public class WriterFormat403
    {
        /// <summary>
        /// Convenience overload that passes a fresh ProjectInfo, so no caller sees the progress
        /// values; the full overload does all the work.
        /// </summary>
        public static void Writer(Stream stream, AvsProject avsProject)
        {
            Writer(stream, avsProject, new ProjectInfo());
        }

        /// <summary>
        /// Writes the project in one pass: header, active objects, scenarios, other data, videos,
        /// trailer. Each length placeholder is handled by saving the position, writing zero and
        /// later seeking back, so the stream must be seekable and writable; setting Position on a
        /// non-seekable stream throws NotSupportedException. The BinaryWriter is never disposed
        /// here, so the stream stays open for the caller.
        /// </summary>
        public static void Writer(Stream stream, AvsProject avsProject, ProjectInfo projInfo)
        {
            // A null ProjectInfo makes the call return before anything is written, leaving the
            // stream untouched.
            if (projInfo == null) return;
            // Progress fraction set at fixed points: 0.05 after active objects, 0.1 after
            // scenarios, 0.15 before the videos, 0.2 and 0.6 inside each video, 1 at the end.
            projInfo.ProcessLoadOrSave = 0;

            // Byte count for the current section. It counts only bytes after the section's 4-byte
            // length field and is reset to 0 before each section.
            uint lengthAll = 0;
            // oldPos holds the offset of a length placeholder; newPos holds the offset to resume
            // writing at once the placeholder is patched.
            long oldPos, newPos;
            // Size of a tagged field's header: a 2-byte ushort tag plus a 4-byte UInt32 length.
            // Adding the payload length gives the full field size, e.g. 6 + 4 = 10 bytes for a
            // 4-byte ID.
            uint sizeSize = 6;

            BinaryWriter bw = new BinaryWriter(stream);

            // файл векtorного проекта .avs
            // 0-1: такие байты в бинарный файле: 42 88
            byte[] signature = { (byte)0x2A, (byte)0x88 };
            bw.Write(signature[0]); // 42
            bw.Write(signature[1]); // 88
            // 2-5: версия основного кода
            int versionCode = 0;
            bw.Write(versionCode); // запишем 0
            // 6-8: тип файла и его версия
            byte[] typeAndVersion = { (byte)((ushort)EverestType.CalmenoVectorApp >> 8),
                            (byte)((ushort)EverestType.CalmenoVectorApp & 0xFF),
                            (byte)FormatVersions.FormatVectorAppCurent };
            // Three bytes: the high byte and then the low byte of the EverestType value
            // (big-endian, unlike the little-endian integers BinaryWriter writes elsewhere), then
            // the format version byte.
            bw.Write(typeAndVersion);
            // 9-12: версия Calmeno, в которой проект был сохранён
            int ver = 0;
            // The saved-version field is always written as 0.
            bw.Write(ver);

            // 13-76: имя автора
            byte[] authorField = new byte[64];
            // A null or empty Authors string gives an empty array, leaving the 64-byte field all
            // zeros.
            byte[] authorBytes = ToBytes(avsProject.Authors);
            // Text longer than 64 UTF-8 bytes is not cut: the whole field is written as zeros
            // instead. Shorter text is padded with zero bytes up to 64.
            if (authorBytes.Length <= authorField.Length)
                for (int i = 0; i < authorBytes.Length; i++)
                    authorField[i] = authorBytes[i];
            // Always exactly 64 bytes, so the description starts at a fixed offset whatever the
            // author text is.
            bw.Write(authorField);
            // 77-332: описание проекта
            byte[] descriptionField = new byte[256];
            byte[] descriptionBytes = ToBytes(avsProject.Descriptions);
            // Same rule for the 256-byte description: if its UTF-8 form doesn't fit, none of it is
            // stored.
            if (descriptionBytes.Length <= descriptionField.Length)
                for (int i = 0; i < descriptionBytes.Length; i++)
                    descriptionField[i] = descriptionBytes[i];
            // Always 256 bytes, which fixes the offsets of every header field that follows.
            bw.Write(descriptionField);
            // 333-336: ID сценария с которого начинается фильм;
            bw.Write(avsProject.StartScenario.ID);
            // 337-340: ID проекта в векторном зале
            int webProjId = 0;
            // A null or empty WebProjectId writes 0.
            if (!string.IsNullOrEmpty(avsProject.WebProjectId))
            {
                // int.TryParse sets webProjId to 0 when the text isn't a valid integer, so a
                // non-numeric ID also writes 0 and does not throw.
                int.TryParse(avsProject.WebProjectId, out webProjId);
            }
            bw.Write(webProjId);
            //341-352: не используется
            byte[] reserved = new byte[12];
            // Twelve zero bytes keep the following section tag at offset 353.
            bw.Write(reserved);
            //353-354: _countHeadBlocksNext (2)
            bw.Write((ushort)HeaderBlockType.AciveObject);

            // 355-358: *** записываем только после полной записи
            oldPos = bw.BaseStream.Position;
            // A zero placeholder, overwritten after the active objects. lengthAll counts every byte written after
            // this field, so the 4 bytes of the field itself are not counted.
            bw.Write(lengthAll);

            // далее идут объекты + скриптовые описания объектов
            bw.Write(avsProject.ActiveObjects.Count);
            // The 4-byte object count is the first thing counted in lengthAll.
            lengthAll += 4;
            // параметры для объектов
            foreach (ActiveObject activeObject in avsProject.ActiveObjects)
            {
                // Strings are converted once up front so their byte lengths can be summed into
                // lenBlockAll before any part of the object is written.
                byte[] title = ToBytes(activeObject.Title);
                byte[] description = ToBytes(activeObject.Description);
                byte[] mousePicture = ToBytes(activeObject.MousePicture);
                string linkIn;
                // The link value depends on the link type: a URL for Avs and Web, the target
                // scenario ID or target frame number as decimal text, and empty text for Empty and
                // any other type. Example: a Frame link to frame 250 stores the three bytes of
                // "250".
                switch (activeObject.Type)
                {
                    default:
                        linkIn = "";
                        break;
                    case ActiveObjectLinkType.Avs:
                    case ActiveObjectLinkType.Web:
                        linkIn = activeObject.URL;
                        break;
                    case ActiveObjectLinkType.Scenario:
                        linkIn = activeObject.Scenario.ID.ToString();
                        break;
                    case ActiveObjectLinkType.Empty:
                        linkIn = "";
                        break;
                    case ActiveObjectLinkType.Frame:
                        linkIn = activeObject.ToFrameNumber.ToString();
                        break;
                }
                // ToBytes turns a null URL into an empty array, giving a zero-length link value.
                byte[] linkInBytes = ToBytes(linkIn);
                byte[] bPopup = ToBytes(activeObject.PopupContent);
                byte[] bSideBar = ToBytes(activeObject.SidebarContent);
                // Booleans become 0 or 1 bytes; these two fields are always written with a length
                // of 1.
                byte isHidObj = Convert.ToByte(activeObject.IsHiddenObject);
                byte isHideTip = Convert.ToByte(activeObject.HideTooltip);
                // The lenXxx values are payload sizes for the tagged fields. A size of 0 is chosen
                // where the value equals its default or the related feature is off, and each size
                // is passed as the length for its field below.
                UInt32 lenId = 4;
                UInt32 lenTitle = (UInt32)title.Length;
                UInt32 lenDescr = (UInt32)description.Length;
                // Used for both the link type and the link options fields, each a 2-byte value,
                // which is why it appears twice in lenBlockAll.
                UInt32 lenActOpt = 2;
                UInt32 leninLocOpt = 2;
                UInt32 lenLinkInBytes = (UInt32)linkInBytes.Length;
                // These boolean flags take one byte only when true.
                UInt32 lenLinkInPopup = activeObject.LinkInPopup ? (UInt32)1 : 0;
                UInt32 lenLinkInSidebar = activeObject.LinkInSidebar ? (UInt32)1 : 0;
                UInt32 lenIsEternal = activeObject.IsEternal ? (UInt32)1 : 0;
                // The pause byte has size 1 only when pausing is enabled, on click or on hover.
                UInt32 lenBehavPause = activeObject.PauseMouseBehaviour != EnableBehaviour.None ? (UInt32)1 : 0;
                UInt32 lenPopupContent = (UInt32)bPopup.Length;
                UInt32 lenBehavPopup, lenTypeBeh, lenPopupLTX, lenPopupLTY, lenPopupWidth, lenPopupHeight, lenPopupAnX, lenPopupAnY, lenPopupClsBtn, lenPopupSzType, lenPopupColor;
                // Popup detail sizes are nonzero only while the popup is enabled; with
                // PopupBehaviour None every popup field gets size 0 whatever its value. Each field
                // is sized only when it differs from its default: coordinates and sizes take 4
                // bytes (written as float), the close button and size type 1 byte, the colour 3
                // bytes.
                if (activeObject.PopupBehaviour != EnableBehaviour.None)
                {
                    lenBehavPopup = 1;
                    lenTypeBeh = activeObject.PopupType != ActiveObjectPopupType.Default ? (UInt32)1 : 0;
                    lenPopupLTX = activeObject.PopupLeftTopX != 0 ? (UInt32)4 : 0;
                    lenPopupLTY = activeObject.PopupLeftTopY != 0 ? (UInt32)4 : 0;
                    lenPopupWidth = activeObject.PopupWidth != 0 ? (UInt32)4 : 0;
                    lenPopupHeight = activeObject.PopupHeight != 0 ? (UInt32)4 : 0;
                    lenPopupAnX = activeObject.PopupAnchorX != 0 ? (UInt32)4 : 0;
                    lenPopupAnY = activeObject.PopupAnchorY != 0 ? (UInt32)4 : 0;
                    lenPopupClsBtn = activeObject.PopupСloseButton ? (UInt32)1 : 0;
                    // Only a percent size type gets a byte; any other size type counts as the
                    // default.
                    lenPopupSzType = activeObject.PopupSizeType == VisualObjectSizeType.Percent ? (UInt32)1 : 0;
                    // Three bytes for the colour, and only when it isn't black.
                    lenPopupColor = activeObject.PopupColor != System.Windows.Media.Colors.Black ? (UInt32)3 : 0;
                }
                else
                {
                    lenBehavPopup = 0;
                    lenTypeBeh = 0;
                    lenPopupLTX = 0;
                    lenPopupLTY = 0;
                    lenPopupWidth = 0;
                    lenPopupHeight = 0;
                    lenPopupAnX = 0;
                    lenPopupAnY = 0;
                    lenPopupClsBtn = 0;
                    lenPopupSzType = 0;
                    lenPopupColor = 0;
                }
                UInt32 lenSideBarContent = (UInt32)bSideBar.Length;
                UInt32 lenBehavSidebar, lenEdgeSidebar, lenSidebarSize, lenTypeSidebar, lenSidebartrans, lenSidebarClsBtn, lenSidebarSplit, lenSidebarColor;
                // Sidebar sizes follow the popup rule: all zero when the sidebar is off. The
                // location takes a byte only when it isn't Right.
                if (activeObject.SidebarBehaviour != EnableBehaviour.None)
                {
                    lenBehavSidebar = 1;
                    lenEdgeSidebar = activeObject.SidebarLocation != ActiveObjectSidebarLocation.Right ? (UInt32)1 : 0;
                    // Size and size type are tied: both are sized only when SidebarSize is
                    // nonzero, so a size type is never counted without a size.
                    if (activeObject.SidebarSize != 0)
                    {
                        lenSidebarSize = 4;
                        lenTypeSidebar = 1;
                    }
                    else
                    {
                        lenSidebarSize = 0;
                        lenTypeSidebar = 0;
                    }
                    lenSidebartrans = activeObject.SidebarTransparency != 0 ? (UInt32)1 : 0;
                    lenSidebarClsBtn = activeObject.SidebarСloseButton != false ? (UInt32)1 : 0;
                    lenSidebarSplit = activeObject.SidebarSplitter != false ? (UInt32)1 : 0;
                    lenSidebarColor = activeObject.SidebarColor != System.Windows.Media.Colors.Black ? (UInt32)3 : 0;
                }
                else
                {
                    lenBehavSidebar = 0;
                    lenEdgeSidebar = 0;
                    lenSidebarSize = 0;
                    lenTypeSidebar = 0;
                    lenSidebartrans = 0;
                    lenSidebarClsBtn = 0;
                    lenSidebarSplit = 0;
                    lenSidebarColor = 0;
                }
                byte[] bPictureContent = ToBytes(activeObject.PictureContent);
                UInt32 lenPictureContent = (UInt32)bPictureContent.Length;
                UInt32 lenBehavPicture, lenPicWidth, lenPicHeight, lenPosX, lenPosY;
                // When the picture is enabled, its width, height and position take 4 bytes each,
                // and only when nonzero.
                if (activeObject.PictureBehaviour != EnableBehaviour.None)
                {
                    lenBehavPicture = 1;
                    lenPicWidth = activeObject.PictureWidth != 0 ? (UInt32)4 : 0;
                    lenPicHeight = activeObject.PictureHeight != 0 ? (UInt32)4 : 0;
                    lenPosX = activeObject.PicturePosX != 0 ? (UInt32)4 : 0;
                    lenPosY = activeObject.PicturePosY != 0 ? (UInt32)4 : 0;
                }
                else
                {
                    lenBehavPicture = 0;
                    lenPicWidth = 0;
                    lenPicHeight = 0;
                    lenPosX = 0;
                    lenPosY = 0;
                }
                UInt32 lenmousePicture = (UInt32)mousePicture.Length;
                UInt32 lenmHotShotX = 0, lenmHotShotY = 0;
                // Hotspot coordinates take one byte each, and only when nonzero.
                if (activeObject.MousePictureHotShotX != 0)
                    lenmHotShotX = 1;
                if (activeObject.MousePictureHotShotY != 0)
                    lenmHotShotY = 1;

                // общий размер блока объекта
                UInt32 lenBlockAll = lenId + lenTitle + lenDescr + lenActOpt + lenActOpt + lenLinkInBytes
                   + lenPopupContent + lenSideBarContent + lenPictureContent + lenIsEternal + lenBehavPause
                    + lenBehavPopup + lenTypeBeh + lenPopupLTX + lenPopupLTY + lenPopupWidth
                    + lenPopupHeight + lenPopupAnX + lenPopupAnY + lenPopupClsBtn + lenPopupSzType + lenPopupColor
                   + lenBehavSidebar + lenEdgeSidebar + lenSidebarSize + lenTypeSidebar + lenSidebartrans + lenSidebarClsBtn
                   + lenSidebarSplit + lenSidebarColor
                   + lenBehavPicture + lenPicWidth + lenPicHeight + lenPosX + lenPosY
                   + lenmousePicture + lenmHotShotX + lenmHotShotY + lenLinkInPopup + lenLinkInSidebar
                   // the 1-byte fields written below: hidden object, hide tooltip, the popup, sidebar and
                   // picture display times, the picture close button, and the no-scroll flags when set
                   + 6 + (activeObject.PopupNoScrolling ? (UInt32)1 : 0) + (activeObject.SidebarNoScrolling ? (UInt32)1 : 0);

                // тип данных, размер, длина
                bw.Write(lenBlockAll);
                // The 4-byte object size is counted in lengthAll. lenBlockAll itself sums payload
                // sizes only, without the 6-byte headers. Example: an object with a 5-byte title,
                // no description, an Empty link and every other setting off or default gives 4 + 5
                // + 2 + 2 + 6 = 19.
                lengthAll += 4;
                // id
                PropertyWriter.Write(activeObject.ID, bw, HeaderBlockType.AciveObject_ID, lenId, ref lengthAll);
                // title
                PropertyWriter.Write(title, bw, HeaderBlockType.AciveObject_NAME, lenTitle, ref lengthAll);
                // description
                PropertyWriter.Write(description, bw, HeaderBlockType.AciveObject_DESCRIPTION, lenDescr, ref lengthAll);
                // option
                bw.Write((ushort)HeaderBlockType.AciveObject_LINK_TYPE);
                bw.Write(lenActOpt);
                // The link type is stored as a 2-byte short.
                bw.Write((short)activeObject.Type);
                // 8 bytes are counted: 2 for the tag, 4 for the UInt32 length and 2 for the value,
                // i.e. sizeSize + lenActOpt.
                lengthAll = lengthAll + sizeSize + lenActOpt;

                // Options start at None and are built by setting or clearing single flags.
                // External is always set and Hidden always cleared, whatever the object holds.
                ActiveObjectLinkOptions options = ActiveObjectLinkOptions.None;
                UpdateOption(ref options, ActiveObjectLinkOptions.External, true);
                UpdateOption(ref options, ActiveObjectLinkOptions.Hidden, false);
                UpdateOption(ref options, ActiveObjectLinkOptions.LinkInPopup, activeObject.LinkInPopup);
                UpdateOption(ref options, ActiveObjectLinkOptions.LinkInSidebar, activeObject.LinkInSidebar);
                // Pause, popup and sidebar each add at most one flag, OnClick or OnHover, chosen
                // by the matching behaviour; any other behaviour adds neither.
                if (activeObject.PauseMouseBehaviour == EnableBehaviour.OnClick)
                {
                    UpdateOption(ref options, ActiveObjectLinkOptions.PauseOnClick, true);
                }
                if (activeObject.PauseMouseBehaviour == EnableBehaviour.OnHover)
                {
                    UpdateOption(ref options, ActiveObjectLinkOptions.PauseOnHover, true);
                }
                if (activeObject.PopupBehaviour == EnableBehaviour.OnClick)
                {
                    UpdateOption(ref options, ActiveObjectLinkOptions.PopupOnClick, true);
                }
                if (activeObject.PopupBehaviour == EnableBehaviour.OnHover)
                {
                    UpdateOption(ref options, ActiveObjectLinkOptions.PopupOnHover, true);
                }
                if (activeObject.SidebarBehaviour == EnableBehaviour.OnClick)
                {
                    UpdateOption(ref options, ActiveObjectLinkOptions.SidebarOnClick, true);
                }
                if (activeObject.SidebarBehaviour == EnableBehaviour.OnHover)
                {
                    UpdateOption(ref options, ActiveObjectLinkOptions.SidebarOnHover, true);
                }
                if (activeObject.Type == ActiveObjectLinkType.Empty)
                {
                    UpdateOption(ref options, ActiveObjectLinkOptions.None, true);
                }
                

                bw.Write((ushort)HeaderBlockType.AciveObject_LINK_OPTIONS);
                bw.Write(lenActOpt);
                // The combined flags go out as a 2-byte ushort, counted as 8 bytes with their
                // header below.
                bw.Write((ushort)options);
                lengthAll = lengthAll + sizeSize + lenActOpt;
                // linkIn
                PropertyWriter.Write(linkInBytes, bw, HeaderBlockType.AciveObject_LINK_VALUE, lenLinkInBytes, ref lengthAll);
                // popup
                PropertyWriter.Write(bPopup, bw, HeaderBlockType.AciveObject_POPUP, lenPopupContent, ref lengthAll);
                // sideBar
                PropertyWriter.Write(bSideBar, bw, HeaderBlockType.AciveObject_SIDEBAR, lenSideBarContent, ref lengthAll);
                // скрытие объекта в просмотре
                PropertyWriter.Write(isHidObj, bw, HeaderBlockType.AciveObject_HIDDEN_OBJECT, 1, ref lengthAll);
                // скрытие всплывающих подсказок на объекте
                PropertyWriter.Write(isHideTip, bw, HeaderBlockType.AciveObject_HIDE_TOOLTIP, 1, ref lengthAll);
                // присутствие объекта
                PropertyWriter.Write(activeObject.IsEternal, bw, HeaderBlockType.AciveObject_IsEternal, lenIsEternal, ref lengthAll);
                // паузка
                PropertyWriter.Write((Byte)activeObject.PauseMouseBehaviour, bw, HeaderBlockType.AciveObject_Pause, lenBehavPause, ref lengthAll);
                // поведение всплывашки
                PropertyWriter.Write((byte)activeObject.PopupBehaviour, bw, HeaderBlockType.AciveObject_POPUP_ShowType, lenBehavPopup, ref lengthAll);
                // тип поведения
                PropertyWriter.Write((byte)activeObject.PopupType, bw, HeaderBlockType.AciveObject_POPUP_Type, lenTypeBeh, ref lengthAll);
                // левый верхний угол X во вспл.
                PropertyWriter.Write((float)activeObject.PopupLeftTopX, bw, HeaderBlockType.AciveObject_POPUP_LeftTop_X, lenPopupLTX, ref lengthAll);
                // левый верхний угол Y во вспл.
                PropertyWriter.Write((float)activeObject.PopupLeftTopY, bw, HeaderBlockType.AciveObject_POPUP_LeftTop_Y, lenPopupLTY, ref lengthAll);
                // размер шир во вспл.
                PropertyWriter.Write((float)activeObject.PopupWidth, bw, HeaderBlockType.AciveObject_POPUP_Width, lenPopupWidth, ref lengthAll);
                // размер высот во вспл.
                PropertyWriter.Write((float)activeObject.PopupHeight, bw, HeaderBlockType.AciveObject_POPUP_Height, lenPopupHeight, ref lengthAll);
                // длина якоря
                PropertyWriter.Write((float)activeObject.PopupAnchorX, bw, HeaderBlockType.AciveObject_POPUP_Anchor_X, lenPopupAnX, ref lengthAll);
                // высота якоря
                PropertyWriter.Write((float)activeObject.PopupAnchorY, bw, HeaderBlockType.AciveObject_POPUP_Anchor_Y, lenPopupAnY, ref lengthAll);
                // кнопка закрытия
                PropertyWriter.Write(activeObject.PopupСloseButton, bw, HeaderBlockType.AciveObject_POPUP_CloseButtom, lenPopupClsBtn, ref lengthAll);
                // тип размера
                PropertyWriter.Write((byte)activeObject.PopupSizeType, bw, HeaderBlockType.AciveObject_POPUP_SizeType, lenPopupSzType, ref lengthAll);
                // цвет слоя
                PropertyWriter.Write(activeObject.PopupColor, bw, HeaderBlockType.AciveObject_POPUP_Color, lenPopupColor, ref lengthAll);
                // блокирует прокрутку
                if (activeObject.PopupNoScrolling)
                    PropertyWriter.Write((Byte)1, bw, HeaderBlockType.AciveObject_POPUP_NoScrolling, 1, ref lengthAll);
                // длит. всплыв.
                if (activeObject.PopupDisplayTime != 0)
                    PropertyWriter.Write(activeObject.PopupDisplayTime, bw, HeaderBlockType.AciveObject_POPUP_DisplayTime, 1, ref lengthAll);
                else
                    PropertyWriter.Write((Byte)3, bw, HeaderBlockType.AciveObject_POPUP_DisplayTime, 1, ref lengthAll);
                // поведение сайдбара
                PropertyWriter.Write((byte)activeObject.SidebarBehaviour, bw, HeaderBlockType.AciveObject_SIDEBAR_ShowType, lenBehavSidebar, ref lengthAll);
                // положение сайдбара
                PropertyWriter.Write((byte)activeObject.SidebarLocation, bw, HeaderBlockType.AciveObject_SIDEBAR_SidebarLocation, lenEdgeSidebar, ref lengthAll);
                // размер сайдбара
                PropertyWriter.Write((float)activeObject.SidebarSize, bw, HeaderBlockType.AciveObject_SIDEBAR_SidebarSize, lenSidebarSize, ref lengthAll);
                // тип размера
                PropertyWriter.Write((byte)activeObject.SidebarSizeType, bw, HeaderBlockType.AciveObject_SIDEBAR_SidebarSizeType, lenTypeSidebar, ref lengthAll);
                // трансп сайдбара
                PropertyWriter.Write((byte)activeObject.SidebarTransparency, bw, HeaderBlockType.AciveObject_SIDEBAR_SidebarTransparency, lenSidebartrans, ref lengthAll);
                // кнопка закрытия
                PropertyWriter.Write(activeObject.SidebarСloseButton, bw, HeaderBlockType.AciveObject_SIDEBAR_CloseButtom, lenSidebarClsBtn, ref lengthAll);
                // разделитель
                PropertyWriter.Write(activeObject.SidebarSplitter, bw, HeaderBlockType.AciveObject_SIDEBAR_Splitter, lenSidebarSplit, ref lengthAll);
                // цвет
                PropertyWriter.Write(activeObject.SidebarColor, bw, HeaderBlockType.AciveObject_SIDEBAR_Color, lenSidebarColor, ref lengthAll);
                // блокирует прокрутку
                if (activeObject.SidebarNoScrolling)
                    PropertyWriter.Write((Byte)1, bw, HeaderBlockType.AciveObject_SIDEBAR_NoScrolling, 1, ref lengthAll);
                // длит. сайдбара
                PropertyWriter.Write(activeObject.SidebarDisplayTime, bw, HeaderBlockType.AciveObject_SIDEBAR_DisplayTime, 1, ref lengthAll);

                // контент картинки как шаблон
                PropertyWriter.Write(bPictureContent, bw, HeaderBlockType.AciveObject_PICTURE, lenPictureContent, ref lengthAll);
                // поведение картинки
                PropertyWriter.Write((byte)activeObject.PictureBehaviour, bw, HeaderBlockType.AciveObject_PICTURE_ShowType, lenBehavPicture, ref lengthAll);
                // размер шир
                PropertyWriter.Write((float)activeObject.PictureWidth, bw, HeaderBlockType.AciveObject_PICTURE_Width, lenPicWidth, ref lengthAll);
                // размер выш
                PropertyWriter.Write((float)activeObject.PictureHeight, bw, HeaderBlockType.AciveObject_PICTURE_Height, lenPicHeight, ref lengthAll);
                // позиция X
                PropertyWriter.Write((float)activeObject.PicturePosX, bw, HeaderBlockType.AciveObject_PICTURE_Position_X, lenPosX, ref lengthAll);
                // позиция У
                PropertyWriter.Write((float)activeObject.PicturePosY, bw, HeaderBlockType.AciveObject_PICTURE_Position_Y, lenPosY, ref lengthAll);
                // длит. картинки
                PropertyWriter.Write(activeObject.PictureDisplayTime, bw, HeaderBlockType.AciveObject_PICTURE_DisplayTime, 1, ref lengthAll);
                // кнопка закрытия
                PropertyWriter.Write(activeObject.PictureСloseButton, bw, HeaderBlockType.AciveObject_PICTURE_CloseButton, 1, ref lengthAll);

                // иконка мыши
                PropertyWriter.Write(mousePicture, bw, HeaderBlockType.AciveObject_MousePicture, lenmousePicture, ref lengthAll);
                // поз иконки
                // X
                PropertyWriter.Write(activeObject.MousePictureHotShotX, bw, HeaderBlockType.AciveObject_MousePicture_HotShotX, lenmHotShotX, ref lengthAll);
                // У
                PropertyWriter.Write(activeObject.MousePictureHotShotY, bw, HeaderBlockType.AciveObject_MousePicture_HotShotY, lenmHotShotY, ref lengthAll);

                // ссылка в попапе и ссылка в сайдбаре
                PropertyWriter.Write(activeObject.LinkInPopup, bw, HeaderBlockType.AciveObject_LinkInPopup, lenLinkInPopup, ref lengthAll);
                // LinkInPopup and LinkInSidebar are stored twice: as option flags above and as
                // separate 1-byte fields when true.
                PropertyWriter.Write(activeObject.LinkInSidebar, bw, HeaderBlockType.AciveObject_LinkInSidebar, lenLinkInSidebar, ref lengthAll);
            }

            // Back-patch the active-object section length at oldPos, then return to the end to
            // keep writing.
            newPos = bw.BaseStream.Position;

            bw.BaseStream.Position = oldPos;
            // The value covers the object count, each object's 4-byte size and every field written
            // after it.
            bw.Write(lengthAll);

            bw.BaseStream.Position = newPos;

            projInfo.ProcessLoadOrSave = 0.05f;

            /// сценарии
            bw.Write((ushort)HeaderBlockType.Scenario);
            /// записываем только после полной записи
            oldPos = bw.BaseStream.Position;
            // lengthAll is reset for the scenario section; the new 4-byte placeholder at oldPos is
            // again not counted in it.
            lengthAll = 0;
            bw.Write(lengthAll);

            // The count includes the start scenario, which is written in addition to every entry
            // of Scenarios.
            bw.Write(avsProject.Scenarios.Count + 1);
            // The 4-byte count is the first counted byte of this section.
            lengthAll += 4;

            // A new list puts StartScenario ahead of the project's scenarios, so a reader meets it
            // first.
            ScenarioList scenarios = new ScenarioList();
            scenarios.Add(avsProject.StartScenario);
            foreach (var sc in avsProject.Scenarios)
            {
                scenarios.Add(sc);
            }

            foreach (Scenario sc in scenarios)
            {
                var scAdd = sc;

                byte[] name = ToBytes(scAdd.Name);
                byte[] description = ToBytes(scAdd.Description);
                // Payload sizes: ID, first file ID and first frame take 4 bytes each; name and
                // description take their UTF-8 lengths.
                UInt32 lenId = 4;
                UInt32 lenNa = (UInt32)name.Length;
                UInt32 lenDe = (UInt32)description.Length;
                UInt32 lenFirstFile = 4;
                UInt32 lenFirstFrame = 4;
                UInt32 lenAddBlocs = 0;

                // Each scenario begins with a 4-byte size. It is back-patched after its commands with the
                // payload lengths of its fields and its whole command block.
                long oldPos1 = bw.BaseStream.Position;
                bw.Write(lenAddBlocs);
                lengthAll += 4;

                bw.Write((ushort)HeaderBlockType.Scenario_ID);
                bw.Write(lenId);
                bw.Write(scAdd.ID);
                // Adds 10 bytes to lengthAll (tag 2, length 4, ID 4), while lenAddBlocs gets only
                // the 4-byte payload.
                lengthAll = lengthAll + sizeSize + lenId;
                lenAddBlocs += lenId;
                // An empty name or description writes no field at all, so a reader must accept
                // them as absent.
                if (lenNa != 0)
                {
                    bw.Write((ushort)HeaderBlockType.Scenario_NAME);
                    bw.Write(lenNa);
                    bw.Write(name);
                    lengthAll = lengthAll + sizeSize + lenNa;
                    lenAddBlocs += lenNa;
                }
                if (lenDe != 0)
                {
                    bw.Write((ushort)HeaderBlockType.Scenario_DESCRIPTION);
                    bw.Write(lenDe);
                    bw.Write(description);
                    lengthAll = lengthAll + sizeSize + lenDe;
                    lenAddBlocs += lenDe;
                }
                bw.Write((ushort)HeaderBlockType.Scenario_STARTVIDEOFILE_ID);
                bw.Write(lenFirstFile);

                // A scenario with no first file is given the selected video of the static
                // AvsProject.CurrentProject, which changes the scenario object itself during
                // saving, not only the written data.
                if ((scAdd.FirstFile == null))
                    scAdd.FirstFile = AvsProject.CurrentProject.Videos.SelectedItem;

                // If there is still no file, ID 0 is written so the field keeps its fixed 4-byte
                // size.
                if ((scAdd.FirstFile != null))
                    bw.Write(scAdd.FirstFile.ID);
                else
                {
                    bw.Write((uint)0);
                }

                lengthAll = lengthAll + sizeSize + lenFirstFile;
                lenAddBlocs += lenFirstFile;

                bw.Write((ushort)HeaderBlockType.Scenario_STARTFRAME);
                bw.Write(lenFirstFrame);
                bw.Write(scAdd.FirstFrame);
                lengthAll = lengthAll + sizeSize + lenFirstFrame;
                lenAddBlocs += lenFirstFrame;

                /// блок команд для сценариев
                /// тк в проекте формата .avs с 1 по 4 версию не предусатривалась,
                /// то все блоки, которые не поддерживаются структсурой записываются как доп блок (lenAddBlocs)
                /// впоследствии при переходе на след версию можно будет считать эти блоки и с прочесть их

                bw.Write((ushort)HeaderBlockType.Scenario_COMMANDS);
                // lenCommands counts every byte after its own 4-byte length field: the command
                // count, then for each command its 2-byte size and all its tagged fields with
                // headers.
                UInt32 lenCommands = 0;
                // Position of the command block length. It is patched once the commands
                // have been written.
                long oldPos2 = bw.BaseStream.Position;
                // занесение временного числа
                bw.Write(lenCommands);

                List<ScenarioCommand> list;

                /// для пустых сценариев, созданных автоматически записываются команды, принудительно
                if (scAdd == avsProject.StartScenario)
                {
                    // The start scenario's commands come from
                    // AutoCreateScenarioCommand.SortCommandScenario instead of from its own
                    // Commands list.
                    list = AutoCreateScenarioCommand.SortCommandScenario(scAdd);
                }
                else
                {
                    // Other scenarios are written from a snapshot of their Commands in their
                    // current order.
                    list = scAdd.Commands.ToList();
                }

                bw.Write(list.Count);
                // The command count is a tagless 4-byte value, yet 6 more bytes are added to
                // lengthAll here. The command tag and length written above are not counted
                // anywhere else, so they are accounted for at this point.
                lengthAll = lengthAll + sizeSize + sizeof(UInt32);
                // lenCommands gets only the 4 bytes of the count, since the block's own tag and
                // length come before the point it measures from.
                lenCommands += (uint)sizeof(uint);
                foreach (var command in list)
                {
                    // Every command has a 1-byte type and a 4-byte source file ID and frame. The
                    // rest depends on the type: PlayFile and PlayCycle add a target file and frame
                    // (4 + 4), PlaySpeed a 4-byte speed, Pause a 2-byte delay, ExecScenario a
                    // 4-byte scenario ID.
                    UInt32 lenType = 1;
                    UInt32 lenFromFile = 4;
                    UInt32 lenFromFrame = 4;
                    UInt32 lenToFile, lenToFrame, lenSpeed, lenDelay, lenToScenario;
                    /// проверка типа команды (с учётом direction)
                    if (command.Type == ScenarioCommandType.PlayFile || command.Type == ScenarioCommandType.PlayCycle)
                    {
                        lenToFile = 4;
                        lenToFrame = 4;
                    }
                    else
                    {
                        lenToFile = 0;
                        lenToFrame = 0;
                    }
                    if (command.Type == ScenarioCommandType.PlaySpeed)
                    {
                        lenSpeed = 4;
                    }
                    else
                        lenSpeed = 0;
                    if (command.Type == ScenarioCommandType.Pause)
                    {
                        lenDelay = 2;
                    }
                    else
                        lenDelay = 0;
                    if (command.Type == ScenarioCommandType.ExecScenario)
                    {
                        lenToScenario = 4;
                    }
                    else
                        lenToScenario = 0;

                    // Sums payload sizes only. Example: PlayFile gives 1 + 4 + 4 + 4 + 4 = 17,
                    // Pause 1 + 4 + 4 + 2 = 11, and a type with no extra fields 9. With headers, a
                    // PlayFile block takes 2 + 5 × 6 + 17 = 49 bytes.
                    UInt16 szListBlock = (ushort)(lenType + lenFromFile + lenFromFrame + lenToFile + lenToFrame + lenSpeed + lenDelay + lenToScenario);

                    bw.Write(szListBlock);
                    // The 2-byte size is counted in both totals.
                    lengthAll += 2;
                    lenCommands += 2;
                    bw.Write((ushort)HeaderBlockType.ScenarioCommand_TYPE);
                    bw.Write(lenType);
                    bw.Write((Byte)command.Type);
                    lengthAll = lengthAll + sizeSize + lenType;
                    lenCommands = lenCommands + sizeSize + lenType;

                    bw.Write((ushort)HeaderBlockType.ScenarioCommand_FROM_VIDEOFILE_ID);
                    bw.Write(lenFromFile);
                    // Every command is expected to carry a VideoFile, since its ID is read
                    // directly.
                    bw.Write(command.VideoFile.ID);
                    lengthAll = lengthAll + sizeSize + lenFromFile;
                    lenCommands = lenCommands + sizeSize + lenFromFile;

                    bw.Write((ushort)HeaderBlockType.ScenarioCommand_FROM_FRAME);
                    bw.Write(lenFromFrame);
                    // From and to frames are ordered so that from is not after to. With
                    // ExecuteFrame 120 and ToFrame 40 the record stores 40, then 120. A ToFrame of
                    // 0 is never swapped.
                    var exFrameEx = command.ExecuteFrame;
                    UInt32 exFrameTo = 0;
                    // Only PlayCycle and PlayFile commands carry a ToFrame; for other types
                    // exFrameTo stays 0.
                    if (command is PlayCycleCommand)
                        exFrameTo = (command as PlayCycleCommand).ToFrame;
                    if (command is PlayFileCommand) exFrameTo = (command as PlayFileCommand).ToFrame;
                    if (exFrameTo < exFrameEx && exFrameTo != 0)
                    {
                        UInt32 tempEx = exFrameEx;
                        exFrameEx = exFrameTo;
                        exFrameTo = tempEx;
                    }
                    bw.Write(exFrameEx);
                    lengthAll = lengthAll + sizeSize + lenFromFrame;
                    lenCommands = lenCommands + sizeSize + lenFromFrame;

                    if (lenToFile != 0)
                    {
                        bw.Write((ushort)HeaderBlockType.ScenarioCommand_TO_VIDEOFILE_ID);
                        bw.Write(lenToFile);
                        // Each branch checks the type enum and then casts with as, so a command
                        // typed PlayFile must be a PlayFileCommand, and PlayCycle a
                        // PlayCycleCommand, for the ToFile access to work.
                        if (command.Type == ScenarioCommandType.PlayFile)
                            bw.Write((command as PlayFileCommand).ToFile.ID);
                        if (command.Type == ScenarioCommandType.PlayCycle)
                            bw.Write((command as PlayCycleCommand).ToFile.ID);
                        lengthAll = lengthAll + sizeSize + lenToFile;
                        lenCommands = lenCommands + sizeSize + lenToFile;
                    }
                    if (lenToFrame != 0)
                    {
                        bw.Write((ushort)HeaderBlockType.ScenarioCommand_TO_FRAME);
                        bw.Write(lenToFrame);
                        if (command.Type == ScenarioCommandType.PlayFile)
                            bw.Write(exFrameTo);
                        if (command.Type == ScenarioCommandType.PlayCycle)
                            bw.Write(exFrameTo);
                        lengthAll = lengthAll + sizeSize + lenToFrame;
                        lenCommands = lenCommands + sizeSize + lenToFrame;
                    }
                    if (lenSpeed != 0)
                    {
                        bw.Write((ushort)HeaderBlockType.ScenarioCommand_TO_SPEED);
                        bw.Write(lenSpeed);
                        // Speed is stored as a 4-byte float.
                        bw.Write((float)(command as PlaySpeedCommand).ToSpeed);
                        lengthAll = lengthAll + sizeSize + lenSpeed;
                        lenCommands = lenCommands + sizeSize + lenSpeed;
                    }
                    if (lenDelay != 0)
                    {
                        bw.Write((ushort)HeaderBlockType.ScenarioCommand_TO_DELEY);
                        bw.Write(lenDelay);
                        // Delay is stored in 2 bytes as a ushort.
                        bw.Write((ushort)(command as PauseCommand).Delay);
                        lengthAll = lengthAll + sizeSize + lenDelay;
                        lenCommands = lenCommands + sizeSize + lenDelay;
                    }
                    if (lenToScenario != 0)
                    {
                        bw.Write((ushort)HeaderBlockType.ScenarioCommand_TO_SCENARIO_ID);
                        bw.Write(lenToScenario);
                        bw.Write((command as ExecuteScenarioCommand).ToScenario.ID);
                        lengthAll = lengthAll + sizeSize + lenToScenario;
                        lenCommands = lenCommands + sizeSize + lenToScenario;
                    }
                }
                // lenAddBlocs ends as the payload sizes of the scenario's own fields plus the
                // whole command block. Example: named "Intro" (5 bytes), no description, no
                // commands: lenCommands = 4 and lenAddBlocs = 4 + 5 + 4 + 4 + 4 = 21, while
                // lengthAll grows by 4 + 10 + 11 + 10 + 10 + 10 = 55.
                lenAddBlocs += lenCommands;
                newPos = bw.BaseStream.Position;
                // Two patches, the scenario size and then the command block length, before
                // returning to the end.
                bw.BaseStream.Position = oldPos1;
                bw.Write(lenAddBlocs);
                bw.BaseStream.Position = oldPos2;
                bw.Write(lenCommands);
                bw.BaseStream.Position = newPos;
            }

            // Patch the scenario section length saved before the scenarios. It includes the count and every
            // scenario with its headers.
            newPos = bw.BaseStream.Position;
            bw.BaseStream.Position = oldPos;
            bw.Write(lengthAll);

            bw.BaseStream.Position = newPos;

            // Progress value set once the scenario section is complete.
            projInfo.ProcessLoadOrSave = 0.1f;

            /// здесь была диалоговая инф-я
            bw.Write((ushort)HeaderBlockType.OtherData);
            // The other-data section is a fixed stub: a length of 4 and a single zero int as
            // payload. lengthAll holds no further meaning here and is reset below.
            lengthAll = 4;
            bw.Write(lengthAll);
            bw.Write(0);
            lengthAll += 4;

            bw.Write((ushort)HeaderBlockType.Video);
            /// записываем только после полной записи
            oldPos = bw.BaseStream.Position;
            // lengthAll is reset for the video section.
            lengthAll = 0;
            bw.Write(lengthAll);

            // Only videos with a Uri are counted, matching the loop below that skips the rest, so
            // the count equals the number of records written.
            bw.Write(avsProject.Videos.Count(video => video.Uri != null));
            lengthAll += 4;
            projInfo.ProcessLoadOrSave = 0.15f;

            foreach (var vfile in avsProject.Videos)
            {
                // A video with no Uri writes nothing at all, and the count written above leaves
                // it out.
                if (vfile.Uri == null)
                    continue;

                // The URL field stores the resolver's formatted Uri text as UTF-8, not vfile.Uri
                // as given.
                byte[] Uri = ToBytes(ApiHelper.UriResolver.GetFormattedUri(vfile.Uri).OriginalString);
                // Fixed payload sizes: 4 bytes each for ID, frame count, duration, frame rate,
                // width and height; 2 bytes each for grid width and height; 1 byte for the cell
                // size.
                UInt32 lenId = 4;
                UInt32 lenFU = (UInt32)Uri.Length;
                UInt32 lenNFramec = 4;
                UInt32 lenDTime = 4;
                UInt32 lenFrameRate = 4;
                UInt32 lenWidth = 4;
                UInt32 lenHeight = 4;
                UInt32 lenGridX = 2;
                UInt32 lenGridY = 2;
                UInt32 lenGridC = 1;
                UInt32 lenAddBlocs = 0;

                // Each video begins with a 4-byte size that is back-patched once the video is written.
                long oldPos1 = bw.BaseStream.Position;
                // Size placeholder for this video, counted as 4 bytes in lengthAll.
                bw.Write(lenAddBlocs);
                lengthAll += 4;

                bw.Write((ushort)HeaderBlockType.Video_ID);
                bw.Write(lenId);
                bw.Write(vfile.ID);
                lengthAll = lengthAll + sizeSize + lenId;
                lenAddBlocs += lenId;

                if (lenFU != 0)
                {
                    bw.Write((ushort)HeaderBlockType.Video_URL);
                    bw.Write(lenFU);
                    bw.Write(Uri);
                    lengthAll = lengthAll + sizeSize + lenFU;
                    lenAddBlocs += lenFU;
                }
                bw.Write((ushort)HeaderBlockType.Video_DURATION_FRAMES);
                bw.Write(lenNFramec);
                bw.Write((UInt32)vfile.DurationFrames);
                lengthAll = lengthAll + sizeSize + lenNFramec;
                lenAddBlocs += lenNFramec;

                bw.Write((ushort)HeaderBlockType.Video_DURATION_TIME);
                bw.Write(lenDTime);
                // Duration is nullable and read through .Value, so a video without a duration
                // throws InvalidOperationException here and the save stops with the stream partly
                // written. The ticks are cast to UInt32 to fit the 4-byte field.
                bw.Write((UInt32)vfile.Duration.Value.Ticks);
                lengthAll = lengthAll + sizeSize + lenDTime;
                lenAddBlocs += lenDTime;

                bw.Write((ushort)HeaderBlockType.Video_FRAME_RATE);
                bw.Write(lenFrameRate);
                // The frame rate is stored as a 4-byte float.
                bw.Write((float)vfile.FrameRate);
                lengthAll = lengthAll + sizeSize + lenFrameRate;
                lenAddBlocs += lenFrameRate;

                bw.Write((ushort)HeaderBlockType.Video_WIDTH_PIX);
                bw.Write(lenWidth);
                bw.Write(vfile.VideoWidth);
                lengthAll = lengthAll + sizeSize + lenWidth;
                lenAddBlocs += lenWidth;
                bw.Write((ushort)HeaderBlockType.Video_HEIGHT_PIX);
                bw.Write(lenHeight);
                bw.Write(vfile.VideoHeight);
                lengthAll = lengthAll + sizeSize + lenHeight;
                lenAddBlocs += lenHeight;

                bw.Write((ushort)HeaderBlockType.Video_GRID_WIDTH);
                bw.Write(lenGridX);
                // Grid dimensions are stored as 2-byte ushorts and the cell size as a single byte.
                bw.Write((ushort)vfile.GridSizeX);
                lengthAll = lengthAll + sizeSize + lenGridX;
                lenAddBlocs += lenGridX;

                bw.Write((ushort)HeaderBlockType.Video_GRID_HEIGHT);
                bw.Write(lenGridY);
                bw.Write((ushort)vfile.GridSizeY);
                lengthAll = lengthAll + sizeSize + lenGridY;
                lenAddBlocs += lenGridY;

                bw.Write((ushort)HeaderBlockType.Video_GRID_SIZE_CALL);
                bw.Write(lenGridC);
                bw.Write((byte)vfile.CellSize);
                lengthAll = lengthAll + sizeSize + lenGridC;
                lenAddBlocs += lenGridC;

                bw.Write((ushort)HeaderBlockType.Video_FRAME_RLE_CODE);
                UInt32 lenHData = 0;
                // Offset of the coded-frame data length, patched after the frames; lenHData counts
                // every byte after this field.
                long oldPos2 = bw.BaseStream.Position;
                // занесение временного числа
                bw.Write(lenHData);

                // Frames are first passed through ClearRemovedObjects.ClearFrames with the
                // duration, and the result is then coded by CodingMarkupFrames.Coding.
                var frames = ClearRemovedObjects.ClearFrames(vfile.Frames, vfile.DurationFrames);
                
                projInfo.ProcessLoadOrSave = 0.2f;
                var codingFrames = CodingMarkupFrames.Coding(frames);
                
                // The values 0.2 and 0.6 are set for each video, so with several videos the
                // reported progress moves back and forth.
                projInfo.ProcessLoadOrSave = 0.6f;
                
                // A coded frame count, then for each coded frame its start frame, its frame count,
                // its markers and its object maps.
                bw.Write(codingFrames.Count);
                lenHData += 4;
                foreach (var frame in codingFrames)
                {
                    // Each coded frame covers CountVideoFrames frames from StartVideoFrame; both
                    // are written as 4 bytes.
                    bw.Write((UInt32)frame.StartVideoFrame);
                    lenHData += 4;
                    bw.Write(frame.CountVideoFrames);
                    lenHData += 4;

                    // Keeps only markers whose IdActiveObject, as an absolute value, matches the
                    // ID of an active object in the project; the written ID keeps its sign. The
                    // query is deferred and is enumerated twice, once for the count and once to
                    // write.
                    var markers = from marker in frame.ObjectMapList.Markers
                        join activeObject in avsProject.ActiveObjects on (Math.Abs(marker.IdActiveObject)) equals (short) activeObject.ID
                        select marker;
                    bw.Write(markers.Count());
                    lenHData += 4;
                    foreach(var m in markers)
                    {
                        // Each marker takes 6 bytes: X, Y and object ID, 2 bytes each.
                        bw.Write(m.X);
                        lenHData += 2;
                        bw.Write(m.Y);
                        lenHData += 2;
                        bw.Write(m.IdActiveObject);
                        lenHData += 2;
                    }

                    // Object maps are kept only when their key is the ID of an object in
                    // ActiveObjects.
                    var @objectMaps = from map in frame.ObjectMapList
                                      join activeObject in avsProject.ActiveObjects on map.Key equals activeObject.ID
                                      select map.Value;
                    bw.Write(objectMaps.Count());
                    lenHData += 4;
                    foreach (var objectMap in objectMaps)
                    {
                        // Fixed part of each map: a 4-byte object ID, start X/Y and bounding
                        // min/max as 2-byte values, then a 4-byte entry count, 20 bytes before the
                        // entries.
                        bw.Write(objectMap.ObjectId);
                        lenHData += 4;
                        bw.Write(objectMap.StartX);
                        lenHData += 2;
                        bw.Write(objectMap.StartY);
                        lenHData += 2;
                        bw.Write((UInt16)objectMap.MinX);
                        lenHData += 2;
                        bw.Write((UInt16)objectMap.MinY);
                        lenHData += 2;
                        bw.Write((UInt16)objectMap.MaxX);
                        lenHData += 2;
                        bw.Write((UInt16)objectMap.MaxY);
                        lenHData += 2;
                        // Each map is cast to StretchMap; any other map type raises
                        // InvalidCastException.
                        bw.Write((UInt32)((StretchMap)objectMap).Map.Count);
                        lenHData += 4;
                        foreach (var markUp in ((StretchMap)objectMap).Map)
                        {
                            // An entry whose Start equals MarkupBlock.EmptyBlock takes 2 bytes;
                            // any other takes 4, with End after Start, so a reader must check
                            // Start before reading End.
                            bw.Write(markUp.Start);
                            lenHData += 2;
                            if (markUp.Start != MarkupBlock.EmptyBlock)
                            {
                                bw.Write(markUp.End);
                                lenHData += 2;
                            }
                        }
                    }
                }
                // lenHData example: one coded frame with one marker and no maps gives 4 + 4 + 4 +
                // 4 + 6 + 4 = 26 bytes.
                newPos = bw.BaseStream.Position;
                bw.BaseStream.Position = oldPos2;
                bw.Write(lenHData);
                // lengthAll gets the data's tag and length (6 bytes) plus the data; lenAddBlocs
                // gets only the data, like the other video fields.
                lengthAll = lengthAll + sizeSize + lenHData;
                lenAddBlocs += lenHData;
                bw.BaseStream.Position = oldPos1;
                // The video size is patched last, after lenHData has been added, then writing
                // resumes at the end.
                bw.Write(lenAddBlocs);
                bw.BaseStream.Position = newPos;
            }

            newPos = bw.BaseStream.Position;
            bw.BaseStream.Position = oldPos;
            // Patch the video section length, which counts the video count and every video record.
            bw.Write(lengthAll);

            bw.BaseStream.Position = newPos;
            // A fixed int is appended after the video section; it lies outside every length field.
            bw.Write(777);

            // Progress reaches 1 once everything has been written.
            projInfo.ProcessLoadOrSave = 1f;
        }

        /// <summary>
        /// Sets flag in options when value is true and clears it otherwise, both through
        /// ActiveObjectLinkOptionsHelper.
        /// </summary>
        private static void UpdateOption(ref ActiveObjectLinkOptions options, ActiveObjectLinkOptions flag, bool value) {
            options = value ? ActiveObjectLinkOptionsHelper.SetFlag(options, flag) : ActiveObjectLinkOptionsHelper.ClearFlag(options, flag);
        }

        /// <summary>
        /// Returns UTF-8 bytes without a byte order mark. Null and empty strings both give a
        /// zero-length array, so callers can read .Length without checking for null.
        /// </summary>
        static byte[] ToBytes(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return (Encoding.GetEncoding("utf-8")).GetBytes("");
            }
            return (Encoding.GetEncoding("utf-8")).GetBytes(str);
        }
    }
}
