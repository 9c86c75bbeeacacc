/*
 * Serializes a project into a binary stream as a fixed-size header followed by length-prefixed
 * blocks: active objects, scenarios with their command lists, a fixed other-data block, and videos
 * with their encoded frame markup, then a closing int. Tagged values written inline are a 2-byte
 * tag, a 4-byte length and the payload. A block's length is only known after its contents are
 * written, so the code writes a zero placeholder, remembers its position, sums byte counts into
 * running counters, then seeks back to overwrite it. The stream must therefore be seekable.
 * Progress is reported through projInfo.ProcessLoadOrSave as the write advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using System.IO;
using System.Text;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Markup;
using Calmeno.Api;

namespace Calmeno.IO
{
    /// <summary>
    /// Every member is static, so calls share no state beyond the stream, project and progress
    /// object passed in.
    /// </summary>
    public class WriterFormat402
    {

        /// <summary>
        /// Supplies a new ProjectInfo that the caller never sees, so the progress values set during
        /// the write are not observable from this overload.
        /// </summary>
        public static void Writer(Stream stream, AvsProject avsProject)
        {
            Writer(stream, avsProject, new ProjectInfo());
        }

        /// <summary>
        /// Writes the whole project in one pass. It expects avsProject to have a non-null
        /// StartScenario and non-null ActiveObjects, Scenarios and Videos collections. If projInfo
        /// is null it returns before writing a single byte, so the stream is left untouched.
        /// </summary>
        public static void Writer(Stream stream, AvsProject avsProject, ProjectInfo projInfo)
        {
            if (projInfo == null) return;

            // Progress moves through 0, 0.05, 0.1 and 0.15. It then goes to 0.2 and 0.6 once for
            // each video, and ends at 1.
            projInfo.ProcessLoadOrSave = 0f;
            // Running byte total for the current top-level block, covering everything after the
            // block's own length field. It is reset and reused for each block.
            uint blocksize = 0; //размер блока записан в размере блока

            long positionSizeData = 0;   //для запоминания позиции чтобы записать в неё размер данных

            // Holds the end-of-data position so the writer can return there after seeking back to
            // patch the video and frame lengths.
            long positionEndData = 0;    //для последующего перемещения в конец записи данных

            // Six bytes is the overhead of one tagged value: a 2-byte ushort tag plus a 4-byte
            // uint length. A tagged 4-byte scenario ID therefore adds 6 + 4 = 10 to blocksize.
            uint minSizeEmptyBlock = 6;          //по умолчанию размер отдельного блока 

            //используется для записи только числовых параметров, для других параметров можно узнать из настроек
            var writer = new BinaryWriter(stream);

            //работаем 
            //записываем заголовок проекта File CALMENO
            byte[] fileId = new byte[2];
            // Two fixed identifier bytes open the stream. Each is written as a single byte.
            fileId[0] = 0x2a;
            fileId[1] = 0x88;

            writer.Write(fileId[0]);
            writer.Write(fileId[1]);

            //запишем зарезервированное.
            int resFile = 0;
            // Written as an int, so it takes 4 zero bytes.
            writer.Write(resFile);

            //запишем версию
            byte[] version = new byte[3];
            // Three single-byte version numbers. Because this is a raw byte array, it is written
            // with no length prefix.
            version[0] = 4;
            version[1] = 0;
            version[2] = 2;

            writer.Write(version);

            //флаги в версии 0.1 не используются
            int flagsFile = 0;
            // Another 4-byte int, always zero here.
            writer.Write(flagsFile);

            //запишем имя автора в заголовок файла (автор фиксированной длины)
            byte[] bAuthor = new byte[64];
            // A null or empty author becomes an empty array, which leaves all 64 bytes zero.
            byte[] temp64 = ToBytes(avsProject.Authors);

            // The author is copied only when its UTF-8 bytes fit. A 70-byte author is not
            // truncated; the whole field stays zero. A 10-byte author fills the first 10 bytes and
            // leaves 54 zero bytes of padding. The limit counts bytes, not characters.
            if (temp64.Length <= bAuthor.Length)
                for (int i = 0; i < temp64.Length; i++) bAuthor[i] = temp64[i];

            // The field is always exactly 64 bytes, whatever the author's length, so the fields
            // that follow keep fixed offsets.
            writer.Write(bAuthor);

            //запишем описание
            byte[] bDescription = new byte[256];
            // Same fit-or-zero rule as the author, with a 256-byte field.
            byte[] temp256 = ToBytes(avsProject.Descriptions);  //фиксированной длины

            if (temp256.Length <= bDescription.Length)
                for (int i = 0; i < temp256.Length; i++) bDescription[i] = temp256[i];

            writer.Write(bDescription);

            //Идентификатор начального сценария
            writer.Write(avsProject.StartScenario.ID);

            //web-код
            int webProjectId = 0;

            // Null or empty IDs skip parsing and keep 0.
            if (!string.IsNullOrEmpty(avsProject.WebProjectId))
            {
                // On failure int.TryParse sets the out value to 0, so a non-numeric web ID is
                // written as 0.
                int.TryParse(avsProject.WebProjectId, out webProjectId);
            }

            writer.Write(webProjectId);

            //Резерв
            byte[] res = new byte[12];
            // Twelve zero bytes of padding complete the header.
            writer.Write(res);

            //блоки проекта
            //запишем данные по размеру активных объектов блока
            writer.Write((ushort)HeaderBlockType.AciveObject);

            // The position of the block length is remembered so it can be overwritten once every
            // active object has been written.
            long positionSizeBlock = writer.BaseStream.Position;
            writer.Write(blocksize);  // размер блока будет записан после записи всех его элементов
            // The object count is a 4-byte int and is counted in blocksize. The block's own length
            // field is not counted.
            writer.Write(avsProject.ActiveObjects.Count);
            blocksize += 4;

            //формат записи активных объектов блоках 1000
            foreach (var activeObject in avsProject.ActiveObjects)
            {
                // All variable-length values are encoded before anything is written. Their byte
                // counts feed sizeNote, which must come before the properties in the stream.
                var title = ToBytes(activeObject.Title);
                var description = ToBytes(activeObject.Description);
                var mousePicture = ToBytes(activeObject.MousePicture);
                string linkUri;
                // The link text depends on the type. Web and Avs use the URL, Scenario uses the
                // target scenario's ID as decimal text, and Frame uses the frame number as text.
                // Empty, Streaming and unknown types use an empty string. The Scenario case needs
                // activeObject.Scenario to be non-null.
                switch (activeObject.Type)
                {
                    case ActiveObjectLinkType.Empty:
                        linkUri = "";
                        break;
                    case ActiveObjectLinkType.Web:
                    case ActiveObjectLinkType.Avs:
                        linkUri = activeObject.URL;
                        break;
                    case ActiveObjectLinkType.Scenario:
                        linkUri = activeObject.Scenario.ID.ToString();
                        break;
                    case ActiveObjectLinkType.Streaming:
                        linkUri = "";
                        break;
                    case ActiveObjectLinkType.Frame:
                        linkUri = activeObject.ToFrameNumber.ToString();
                        break;
                    default:
                        linkUri = "";
                        break;
                }
                var link = ToBytes(linkUri);
                var popupContent = ToBytes(activeObject.PopupContent);
                var sidebarContent = ToBytes(activeObject.SidebarContent);
                //получаем длину для размера заголовка длины значений 
                uint sizeblockID = 4;
                uint sizeblockTitle = (uint)title.Length;
                uint sizeblockDescrip = (uint)description.Length;
                uint sizeblockType = 2;
                uint sizeblockOptions = 2;
                uint sizeblockLink = (uint)link.Length;
                uint sizeblockLinkInSidebar;
                uint sizeblockLinkInPopup;
                uint sizeblockIsEternal = activeObject.IsEternal ? 1u : 0;
                // Only the presence of a pause behaviour is sized here. The behaviour's value is
                // written as one byte later.
                uint sizeblockPauseMouseBehaviour = activeObject.PauseMouseBehaviour != EnableBehaviour.None ? 1u : 0;

                uint sizeblockPopupParametres = (uint)popupContent.Length;
                uint sizeBlockPopupBehaviour, sizeBlockPopupType, sizeBlockPopupLeftTopX, sizeBlockPopupLeftTopY, sizeBlockPopupWidth,
                    sizeBlockPopupHeight, sizeBlockPopupAnchorX, sizeBlockPopupAnchorY, sizeBlockPopupСloseButton, sizeBlockPopupSizeType, sizeBlockPopupColor;

                // All popup sizes stay zero unless a popup behaviour is enabled. When it is, each
                // nonzero coordinate or dimension takes 2 bytes. For example, a popup shown on
                // click with width 300, every other number zero, no close button, default type and
                // black colour gives behaviour 1 + width 2 = 3 bytes, plus the popup content
                // length.
                if (activeObject.PopupBehaviour != EnableBehaviour.None)
                {
                    sizeBlockPopupBehaviour = 1;
                    if (activeObject.PopupType != ActiveObjectPopupType.Default)
                    {
                        sizeBlockPopupType = 1;
                    }
                    else sizeBlockPopupType = 0;
                    if (activeObject.PopupLeftTopX != 0) sizeBlockPopupLeftTopX = 2; else sizeBlockPopupLeftTopX = 0;
                    if (activeObject.PopupLeftTopY != 0) sizeBlockPopupLeftTopY = 2; else sizeBlockPopupLeftTopY = 0;
                    if (activeObject.PopupWidth != 0) sizeBlockPopupWidth = 2; else sizeBlockPopupWidth = 0;
                    if (activeObject.PopupHeight != 0) sizeBlockPopupHeight = 2; else sizeBlockPopupHeight = 0;
                    if (activeObject.PopupAnchorX != 0) sizeBlockPopupAnchorX = 2; else sizeBlockPopupAnchorX = 0;
                    if (activeObject.PopupAnchorY != 0) sizeBlockPopupAnchorY = 2; else sizeBlockPopupAnchorY = 0;
                    if (activeObject.PopupСloseButton) sizeBlockPopupСloseButton = 1; else sizeBlockPopupСloseButton = 0;
                    if (activeObject.PopupSizeType == VisualObjectSizeType.Percent) sizeBlockPopupSizeType = 1; else sizeBlockPopupSizeType = 0;
                    // Black is treated as the default and gets size 0. Any other colour is sized
                    // at 3 bytes.
                    if (activeObject.PopupColor == Colors.Black) sizeBlockPopupColor = 0; else sizeBlockPopupColor = 3;
                }
                else
                {
                    sizeBlockPopupBehaviour = 0;
                    sizeBlockPopupType = 0;
                    sizeBlockPopupLeftTopX = 0;
                    sizeBlockPopupLeftTopY = 0;
                    sizeBlockPopupWidth = 0;
                    sizeBlockPopupHeight = 0;
                    sizeBlockPopupAnchorX = 0;
                    sizeBlockPopupAnchorY = 0;
                    sizeBlockPopupСloseButton = 0;
                    sizeBlockPopupSizeType = 0;
                    sizeBlockPopupColor = 0;
                }

                uint sizeblockSideBarParametres = (uint)sidebarContent.Length;
                uint sizeBlockSidebarBehaviour, sizeBlockSidebarLocation, sizeBlockSidebarSize, sizeBlockSidebarSizeType, sizeBlockSidebarTransparency,
                    sizeBlockSidebarСloseButton, sizeBlockSidebarSplitter, sizeBlockSidebarColor;

                // The sidebar follows the same rule as the popup: nothing is sized unless a
                // sidebar behaviour is enabled.
                if (activeObject.SidebarBehaviour != EnableBehaviour.None)
                {
                    sizeBlockSidebarBehaviour = 1;
                    // Right is the default location. Any other location takes 1 byte.
                    if (activeObject.SidebarLocation != ActiveObjectSidebarLocation.Right)
                    {
                        sizeBlockSidebarLocation = 1;
                    }
                    else sizeBlockSidebarLocation = 0;
                    // The size type is sized whenever a nonzero sidebar size exists, regardless of
                    // the size type's own value. A sidebar of size 250 therefore contributes 2 + 1
                    // = 3 bytes.
                    if (activeObject.SidebarSize != 0)
                    {
                        sizeBlockSidebarSize = 2;
                        sizeBlockSidebarSizeType = 1;
                    }
                    else
                    {
                        sizeBlockSidebarSize = 0;
                        sizeBlockSidebarSizeType = 0;
                    }
                    if (activeObject.SidebarTransparency != 0)
                    {
                        sizeBlockSidebarTransparency = 1;
                    }
                    else sizeBlockSidebarTransparency = 0;
                    if (activeObject.SidebarСloseButton)
                    {
                        sizeBlockSidebarСloseButton = 1;
                    }
                    else sizeBlockSidebarСloseButton = 0;
                    if (activeObject.SidebarSplitter)
                    {
                        sizeBlockSidebarSplitter = 1;
                    }
                    else sizeBlockSidebarSplitter = 0;
                    // Same colour rule as the popup: black is 0 bytes, any other colour is 3.
                    if (activeObject.SidebarColor == Colors.Black) sizeBlockSidebarColor = 0; else sizeBlockSidebarColor = 3;
                }
                else
                {
                    sizeBlockSidebarBehaviour = 0;
                    sizeBlockSidebarLocation = 0;
                    sizeBlockSidebarSize = 0;
                    sizeBlockSidebarSizeType = 0;
                    sizeBlockSidebarTransparency = 0;
                    sizeBlockSidebarСloseButton = 0;
                    sizeBlockSidebarSplitter = 0;
                    sizeBlockSidebarColor = 0;
                }

                var pictureContent = ToBytes(activeObject.PictureContent);
                uint sizeblockPictureContent = (uint)pictureContent.Length;
                uint sizeBlockPictureBehaviour, sizeBlockPictureWidth, sizeBlockPictureHeight, sizeBlockPicturePosX, sizeBlockPicturePosY;

                // Picture dimensions and position are sized only when a picture behaviour is
                // enabled. Each nonzero value takes 2 bytes.
                if (activeObject.PictureBehaviour != EnableBehaviour.None)
                {
                    sizeBlockPictureBehaviour = 1;
                    if (activeObject.PictureWidth != 0) sizeBlockPictureWidth = 2; else sizeBlockPictureWidth = 0;
                    if (activeObject.PictureHeight != 0) sizeBlockPictureHeight = 2; else sizeBlockPictureHeight = 0;
                    if (activeObject.PicturePosX != 0) sizeBlockPicturePosX = 2; else sizeBlockPicturePosX = 0;
                    if (activeObject.PicturePosY != 0) sizeBlockPicturePosY = 2; else sizeBlockPicturePosY = 0;
                }
                else
                {
                    sizeBlockPictureBehaviour = 0;
                    sizeBlockPictureWidth = 0;
                    sizeBlockPictureHeight = 0;
                    sizeBlockPicturePosX = 0;
                    sizeBlockPicturePosY = 0;
                }

                uint sizeblockMousePictureParametrs = (uint)mousePicture.Length;
                // The hot-spot offsets are sized independently of any behaviour. Each takes 1 byte
                // when nonzero.
                uint sizeBlockMousePictureHotShotX = 0;
                uint sizeBlockMousePictureHotShotY = 0;

                if (activeObject.MousePictureHotShotX != 0) sizeBlockMousePictureHotShotX = 1;
                if (activeObject.MousePictureHotShotY != 0) sizeBlockMousePictureHotShotY = 1;

                // These booleans take 1 byte each when true. They are also folded into the options
                // flags further down.
                if (activeObject.LinkInPopup) sizeblockLinkInPopup = 1; else sizeblockLinkInPopup = 0;
                if (activeObject.LinkInSidebar) sizeblockLinkInSidebar = 1; else sizeblockLinkInSidebar = 0;

                //Размер записи
                var sizeNote = sizeblockID + sizeblockTitle + sizeblockDescrip + sizeblockType + sizeblockOptions + sizeblockLink + sizeblockPopupParametres + sizeblockSideBarParametres +
                        sizeblockPictureContent + sizeblockIsEternal + sizeblockPauseMouseBehaviour + sizeBlockPopupBehaviour + sizeBlockPopupType + sizeBlockPopupLeftTopX +
                        sizeBlockPopupLeftTopY + sizeBlockPopupWidth + sizeBlockPopupHeight + sizeBlockPopupAnchorX + sizeBlockPopupAnchorY + sizeBlockPopupСloseButton +
                        sizeBlockPopupSizeType + sizeBlockPopupColor + sizeBlockSidebarBehaviour + sizeBlockSidebarLocation + sizeBlockSidebarSize + sizeBlockSidebarSizeType + sizeBlockSidebarTransparency +
                        sizeBlockSidebarСloseButton + sizeBlockSidebarSplitter + sizeBlockSidebarColor + sizeBlockPictureBehaviour + sizeBlockPictureWidth + sizeBlockPictureHeight + sizeBlockPicturePosX +
                        sizeBlockPicturePosY + sizeblockMousePictureParametrs + sizeBlockMousePictureHotShotX + sizeBlockMousePictureHotShotY + sizeblockLinkInPopup + sizeblockLinkInSidebar;

                // sizeNote is the sum of payload sizes only, with no tag or length overhead.
                // Example: a link-less Empty object titled "Ab" with every other field default
                // gives ID 4 + title 2 + type 2 + options 2 = 10.
                writer.Write(sizeNote);
                // The record's 4-byte size is counted in blocksize. The PropertyWriter calls below
                // receive blocksize by reference. The inline writes below add their own 6-byte
                // overhead plus payload explicitly.
                blocksize += 4;

                // id активного объекта
                PropertyWriter.Write(activeObject.ID, writer, HeaderBlockType.AciveObject_ID, sizeblockID, ref blocksize);

                // заголовок
                PropertyWriter.Write(title, writer, HeaderBlockType.AciveObject_NAME, sizeblockTitle, ref blocksize);

                // описание
                PropertyWriter.Write(description, writer, HeaderBlockType.AciveObject_DESCRIPTION, sizeblockDescrip, ref blocksize);


                //запись типа гиперссылки 1004
                writer.Write((ushort)HeaderBlockType.AciveObject_LINK_TYPE);
                // The length field is written even though the type always has a fixed 2-byte
                // payload.
                writer.Write(sizeblockType);
                // Cast to short so the value occupies exactly the 2 bytes declared in the length.
                writer.Write((short)activeObject.Type);
                // Adds 6 + 2 = 8 bytes for the inline link-type value.
                blocksize += minSizeEmptyBlock + sizeblockType;

                // Options start empty. External is always set and Hidden always cleared. The link
                // flags mirror the two booleans. Pause, popup and sidebar each add at most one
                // OnClick or OnHover flag. Example: a popup on hover with LinkInPopup true yields
                // External | LinkInPopup | PopupOnHover.
                var actObjectOptions = ActiveObjectLinkOptions.None;
                UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.External, true);
                UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.Hidden, false);
                UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.LinkInPopup, activeObject.LinkInPopup);
                UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.LinkInSidebar, activeObject.LinkInSidebar);

                if (activeObject.PauseMouseBehaviour == EnableBehaviour.OnClick)
                {
                    UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.PauseOnClick, true);
                }
                if (activeObject.PauseMouseBehaviour == EnableBehaviour.OnHover)
                {
                    UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.PauseOnHover, true);
                }

                if (activeObject.PopupBehaviour == EnableBehaviour.OnClick)
                {
                    UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.PopupOnClick, true);
                }
                if (activeObject.PopupBehaviour == EnableBehaviour.OnHover)
                {
                    UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.PopupOnHover, true);
                }

                if (activeObject.SidebarBehaviour == EnableBehaviour.OnClick)
                {
                    UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.SidebarOnClick, true);
                }
                if (activeObject.SidebarBehaviour == EnableBehaviour.OnHover)
                {
                    UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.SidebarOnHover, true);
                }

                if (activeObject.Type == ActiveObjectLinkType.Empty)
                {
                    UpdateOption(ref actObjectOptions, ActiveObjectLinkOptions.None, true);
                }

                // записывается параметры
                writer.Write((ushort)HeaderBlockType.AciveObject_LINK_OPTIONS);
                writer.Write(sizeblockOptions);
                // Written as a ushort to match the 2-byte length declared just before it.
                writer.Write((ushort)actObjectOptions);
                // Adds 6 + 2 = 8 bytes for the options value.
                blocksize += minSizeEmptyBlock + sizeblockOptions;

                // запись Гиперссылки ?
                PropertyWriter.Write(link, writer, HeaderBlockType.AciveObject_LINK_VALUE, sizeblockLink, ref blocksize);

                // записывается PopupContent
                PropertyWriter.Write(popupContent, writer, HeaderBlockType.AciveObject_POPUP, sizeblockPopupParametres, ref blocksize);

                // записывается SidebarContent
                PropertyWriter.Write(sidebarContent, writer, HeaderBlockType.AciveObject_SIDEBAR, sizeblockSideBarParametres, ref blocksize);

                // записывается IsEternal
                PropertyWriter.Write(activeObject.IsEternal, writer, HeaderBlockType.AciveObject_IsEternal, sizeblockIsEternal, ref blocksize);

                // записывается PauseMouseBehaviour
                PropertyWriter.Write((byte)activeObject.PauseMouseBehaviour, writer, HeaderBlockType.AciveObject_Pause, sizeblockPauseMouseBehaviour, ref blocksize);

                // записывается PopupBehaviour
                PropertyWriter.Write((byte)activeObject.PopupBehaviour, writer, HeaderBlockType.AciveObject_POPUP_ShowType, sizeBlockPopupBehaviour, ref blocksize);

                // записывается PopupType
                PropertyWriter.Write((byte)activeObject.PopupType, writer, HeaderBlockType.AciveObject_POPUP_Type, sizeBlockPopupType, ref blocksize);

                // записывается PopupLeftTopX
                PropertyWriter.Write((UInt16)activeObject.PopupLeftTopX, writer, HeaderBlockType.AciveObject_POPUP_LeftTop_X, sizeBlockPopupLeftTopX, ref blocksize);

                // записывается PopupLeftTopY
                PropertyWriter.Write((UInt16)activeObject.PopupLeftTopY, writer, HeaderBlockType.AciveObject_POPUP_LeftTop_Y, sizeBlockPopupLeftTopY, ref blocksize);

                // записывается PopupWidth
                PropertyWriter.Write((UInt16)activeObject.PopupWidth, writer, HeaderBlockType.AciveObject_POPUP_Width, sizeBlockPopupWidth, ref blocksize);

                // записывается PopupHeight
                PropertyWriter.Write((UInt16)activeObject.PopupHeight, writer, HeaderBlockType.AciveObject_POPUP_Height, sizeBlockPopupHeight, ref blocksize);

                // записывается PopupAnchorX
                PropertyWriter.Write((UInt16)activeObject.PopupAnchorX, writer, HeaderBlockType.AciveObject_POPUP_Anchor_X, sizeBlockPopupAnchorX, ref blocksize);

                // записывается PopupAnchorY
                PropertyWriter.Write((UInt16)activeObject.PopupAnchorY, writer, HeaderBlockType.AciveObject_POPUP_Anchor_Y, sizeBlockPopupAnchorY, ref blocksize);

                // записывается PopupСloseButton
                PropertyWriter.Write(activeObject.PopupСloseButton, writer, HeaderBlockType.AciveObject_POPUP_CloseButtom, sizeBlockPopupСloseButton, ref blocksize);

                // записывается PopupSizeType
                PropertyWriter.Write((byte)activeObject.PopupSizeType, writer, HeaderBlockType.AciveObject_POPUP_SizeType, sizeBlockPopupSizeType, ref blocksize);

                // записывается PopupColor
                PropertyWriter.Write(activeObject.PopupColor, writer, HeaderBlockType.AciveObject_POPUP_Color, sizeBlockPopupColor, ref blocksize);

                // записывается SidebarBehaviour
                PropertyWriter.Write((byte)activeObject.SidebarBehaviour, writer, HeaderBlockType.AciveObject_SIDEBAR_ShowType, sizeBlockSidebarBehaviour, ref blocksize);

                // записывается SidebarLocation
                PropertyWriter.Write((byte)activeObject.SidebarLocation, writer, HeaderBlockType.AciveObject_SIDEBAR_SidebarLocation, sizeBlockSidebarLocation, ref blocksize);

                // записывается SidebarSize
                PropertyWriter.Write((UInt16)activeObject.SidebarSize, writer, HeaderBlockType.AciveObject_SIDEBAR_SidebarSize, sizeBlockSidebarSize, ref blocksize);

                // записывается SidebarSizeType
                PropertyWriter.Write((byte)activeObject.SidebarSizeType, writer, HeaderBlockType.AciveObject_SIDEBAR_SidebarSizeType, sizeBlockSidebarSizeType, ref blocksize);

                // записывается SidebarTransparency
                PropertyWriter.Write((byte)activeObject.SidebarTransparency, writer, HeaderBlockType.AciveObject_SIDEBAR_SidebarTransparency, sizeBlockSidebarTransparency, ref blocksize);

                // записывается SidebarСloseButton
                PropertyWriter.Write(activeObject.SidebarСloseButton, writer, HeaderBlockType.AciveObject_SIDEBAR_CloseButtom, sizeBlockSidebarСloseButton, ref blocksize);

                // записывается SidebarSplitter
                PropertyWriter.Write(activeObject.SidebarSplitter, writer, HeaderBlockType.AciveObject_SIDEBAR_Splitter, sizeBlockSidebarSplitter, ref blocksize);

                // записывается SidebarColor
                PropertyWriter.Write(activeObject.SidebarColor, writer, HeaderBlockType.AciveObject_SIDEBAR_Color, sizeBlockSidebarColor, ref blocksize);

                // записывается PictureContent
                PropertyWriter.Write(pictureContent, writer, HeaderBlockType.AciveObject_PICTURE, sizeblockPictureContent, ref blocksize);

                // записывается PictureBehaviour
                PropertyWriter.Write((byte)activeObject.PictureBehaviour, writer, HeaderBlockType.AciveObject_PICTURE_ShowType, sizeBlockPictureBehaviour, ref blocksize);

                // записывается PictureWidth
                PropertyWriter.Write((UInt16)activeObject.PictureWidth, writer, HeaderBlockType.AciveObject_PICTURE_Width, sizeBlockPictureWidth, ref blocksize);

                // записывается PictureHeight
                PropertyWriter.Write((UInt16)activeObject.PictureHeight, writer, HeaderBlockType.AciveObject_PICTURE_Height, sizeBlockPictureHeight, ref blocksize);

                // записывается PicturePosX
                PropertyWriter.Write((UInt16)activeObject.PicturePosX, writer, HeaderBlockType.AciveObject_PICTURE_Position_X, sizeBlockPicturePosX, ref blocksize);

                // записывается PicturePosY
                PropertyWriter.Write((UInt16)activeObject.PicturePosY, writer, HeaderBlockType.AciveObject_PICTURE_Position_Y, sizeBlockPicturePosY, ref blocksize);

                // записывается MousePicture
                PropertyWriter.Write(mousePicture, writer, HeaderBlockType.AciveObject_MousePicture, sizeblockMousePictureParametrs, ref blocksize);

                // записывается MousePictureHotShotX
                PropertyWriter.Write(activeObject.MousePictureHotShotX, writer, HeaderBlockType.AciveObject_MousePicture_HotShotX, sizeBlockMousePictureHotShotX, ref blocksize);

                // записывается MousePictureHotShotY
                PropertyWriter.Write(activeObject.MousePictureHotShotY, writer, HeaderBlockType.AciveObject_MousePicture_HotShotY, sizeBlockMousePictureHotShotY, ref blocksize);

                // записывается LinkInPopup
                PropertyWriter.Write(activeObject.LinkInPopup, writer, HeaderBlockType.AciveObject_LinkInPopup, sizeblockLinkInPopup, ref blocksize);


                // записывается LinkInSidebar
                PropertyWriter.Write(activeObject.LinkInSidebar, writer, HeaderBlockType.AciveObject_LinkInSidebar, sizeblockLinkInSidebar, ref blocksize);


            }
            // Back-patching step: save the end position, seek to the placeholder, overwrite it
            // with the final total, then return to the end. The placeholder and the total are both
            // 4-byte uints, so the overwrite never shifts the data after it.
            long positionEndBlock = writer.BaseStream.Position;
            writer.BaseStream.Position = positionSizeBlock;
            writer.Write(blocksize);
            writer.BaseStream.Position = positionEndBlock;

            // Active objects are done, so progress reaches 0.05.
            projInfo.ProcessLoadOrSave = 0.05f;

            //запись данных по размеру сценариев блока

            writer.Write((ushort)(HeaderBlockType.Scenario));
            // The scenario block repeats the placeholder-and-patch pattern, reusing the same
            // position and total variables.
            positionSizeBlock = writer.BaseStream.Position;

            blocksize = 0;  // размер блока будет записан после записи всех его элементов, обнуляем размер блока

            writer.Write(blocksize);

            // The count is one more than Scenarios because the start scenario is prepended below.
            // The list built from these two sources always has exactly this many entries.
            writer.Write(avsProject.Scenarios.Count + 1); // все + штартовый

            blocksize += 4;

            //добавим в список сценариев проекта, сформированный в дизайнере - стартовый, 
            //для удобства записи отсюда сценариев в документ
            var scenarios = new ScenarioList();

            // The start scenario is always record zero. If Scenarios also holds it, it is written
            // twice, and the count above still matches.
            scenarios.Add(avsProject.StartScenario);
            Scenario scenario;
            foreach (var item in avsProject.Scenarios)
            {
                scenarios.Add(item);
            }

            //формат записи сценариев блоках 3000
            foreach (var item in scenarios)
            {
                scenario = item;

                //размер заголовка длины значений
                var name = ToBytes(scenario.Name);
                var description = ToBytes(scenario.Description);

                // ID, first video and first frame each have a fixed 4-byte payload.
                uint sizeBlockID = 4;
                uint sizeBlockName = (uint)name.Length;
                uint sizeBlockDescr = (uint)description.Length;
                uint sizeBlckFirstFileId = 4;
                uint sizeBlockFirstFrame = 4;

                // blocksizeChild counts only payload bytes plus the command sub-block length,
                // without 6-byte overheads, while blocksize counts everything. For an unnamed
                // scenario with no description and no commands, blocksize grows by 4 + 10 + 10 +
                // 10 + 10 = 44 and blocksizeChild ends at 4 + 4 + 4 + 4 = 16.
                uint blocksizeChild = 0;

                long positionSizeBlockScenario = writer.BaseStream.Position;

                // Each scenario record starts directly with its length, with no tag in front.
                writer.Write(blocksizeChild);  // размер блока будет записан после записи всех его элементов
                blocksize += 4;

                // запись id сценария
                writer.Write((ushort)HeaderBlockType.Scenario_ID);
                writer.Write(sizeBlockID);
                writer.Write(scenario.ID);
                blocksize += minSizeEmptyBlock + sizeBlockID;
                blocksizeChild += sizeBlockID;

                //запись Названия сценария
                if (sizeBlockName != 0)
                {
                    // The name is left out entirely when it encodes to zero bytes. A reader must
                    // treat it as optional; the same applies to the description below.
                    writer.Write((ushort)HeaderBlockType.Scenario_NAME);
                    writer.Write(sizeBlockName);
                    writer.Write(name);
                    blocksize += minSizeEmptyBlock + sizeBlockName;
                    blocksizeChild += sizeBlockName;
                }

                // запись описания сценария
                if (sizeBlockDescr != 0)
                {
                    writer.Write((ushort)HeaderBlockType.Scenario_DESCRIPTION);
                    writer.Write(sizeBlockDescr);
                    writer.Write(description);
                    blocksize += minSizeEmptyBlock + sizeBlockDescr;
                    blocksizeChild += sizeBlockDescr;
                }

                //запись первого видеофайла, если не задан первый файл, берётся выбранный в окне
                writer.Write((ushort)HeaderBlockType.Scenario_STARTVIDEOFILE_ID);
                writer.Write(sizeBlckFirstFileId);
                // If the scenario has no first video, this assigns the currently selected video of
                // AvsProject.CurrentProject, which may differ from avsProject. Saving therefore
                // changes the scenario object itself. If no video is selected, the ID is written
                // as 0.
                if (scenario.FirstFile == null) scenario.FirstFile = AvsProject.CurrentProject.Videos.SelectedItem;
                if (scenario.FirstFile != null) writer.Write(scenario.FirstFile.ID);
                else
                {
                    // Writing an explicit 4-byte zero keeps the declared 4-byte length true even
                    // when no video exists.
                    writer.Write((uint)0);
                }
                blocksize += minSizeEmptyBlock + sizeBlckFirstFileId;
                blocksizeChild += sizeBlckFirstFileId;

                //запись кадра
                writer.Write((ushort)HeaderBlockType.Scenario_STARTFRAME);
                writer.Write(sizeBlockFirstFrame);
                writer.Write(scenario.FirstFrame);
                blocksize += minSizeEmptyBlock + sizeBlockFirstFrame;
                blocksizeChild += sizeBlockFirstFrame;

                //запись команд 3006, блок со списком команд
                writer.Write((ushort)HeaderBlockType.Scenario_COMMANDS);
                // The command list is its own tagged sub-block, with a separately patched length.
                // blocksizeCommands counts the command count, each record's 2-byte size, and each
                // value's 6-byte overhead plus payload.
                uint blocksizeCommands = 0;

                long positionSizeBlockCommands = writer.BaseStream.Position;

                writer.Write(blocksizeCommands);

                //записываем команды сценария
                //перемещение любого сценария, кроме начального, подтягивается к команде на перемещение из начального сценария 
                //(используется при копировании команд из начального сценария, при добавлении команд - запись команд без сделано)
                List<ScenarioCommand> commands;
                // Only the start scenario is written in the order produced by SortCommandScenario.
                // Every other scenario keeps the order of its Commands collection.
                if (scenario == avsProject.StartScenario)
                {
                    commands = AutoCreateScenarioCommand.SortCommandScenario(scenario);
                }
                else
                {
                    commands = scenario.Commands.ToList();
                }

                // Command count as a 4-byte int.
                writer.Write(commands.Count);
                // Adds 10 bytes to the block total: the sub-block's 2-byte tag, 4-byte length and
                // 4-byte count. blocksizeCommands gets only the count, because its own tag and
                // length sit outside it.
                blocksize += minSizeEmptyBlock + 4;
                blocksizeCommands += 4;

                foreach (var sc in commands)
                {
                    // Every command carries a 1-byte type, a 4-byte source video ID and a 4-byte
                    // execute frame, a base payload of 9 bytes.
                    var sizeBlockType = 1u;
                    var sizeBlockVideoFileId = 4u;
                    var sizeBlockExecuteFrame = 4u;
                    uint sizeBlockToFileId, sizeBlockToFrame, sizeBlockToSpeed, sizeBlockIdScenario, sizeBlockPauseDelay;

                    // Extra payload by type: PlayFile and PlayCycle add a target video and a
                    // target frame (8 bytes), PlaySpeed adds a 4-byte speed, Pause a 2-byte delay,
                    // and ExecScenario a 4-byte scenario ID.
                    if (sc.Type == ScenarioCommandType.PlayFile ||
                        sc.Type == ScenarioCommandType.PlayCycle)
                    {
                        sizeBlockToFileId = 4u;
                        sizeBlockToFrame = 4u;
                    }
                    else
                    {
                        sizeBlockToFileId = 0u;
                        sizeBlockToFrame = 0u;
                    }

                    if (sc.Type == ScenarioCommandType.PlaySpeed)
                    {
                        sizeBlockToSpeed = 4;
                    }
                    else sizeBlockToSpeed = 0;

                    if (sc.Type == ScenarioCommandType.Pause)
                    {
                        sizeBlockPauseDelay = 2;
                    }
                    else sizeBlockPauseDelay = 0;

                    if (sc.Type == ScenarioCommandType.ExecScenario)
                    {
                        sizeBlockIdScenario = 4;
                    }
                    else
                    {
                        sizeBlockIdScenario = 0;
                    }

                    // The record size is a 2-byte ushort. Worked values: PlayFile or PlayCycle 9 +
                    // 8 = 17, PlaySpeed or ExecScenario 13, Pause 11, any other type 9.
                    var sizeNote = (ushort)(sizeBlockType + sizeBlockVideoFileId + sizeBlockExecuteFrame + sizeBlockToFileId + sizeBlockToFrame + sizeBlockToSpeed + sizeBlockPauseDelay + sizeBlockIdScenario);

                    // The record size is written bare, with no tag, and counted as 2 bytes in both
                    // totals.
                    writer.Write(sizeNote);
                    blocksize += 2;
                    blocksizeCommands += 2;

                    //запись типа команды
                    writer.Write((ushort)HeaderBlockType.ScenarioCommand_TYPE);
                    writer.Write(sizeBlockType);
                    // The type is written as one byte, matching sizeBlockType.
                    writer.Write((byte)sc.Type);
                    blocksize += minSizeEmptyBlock + sizeBlockType;
                    blocksizeCommands += minSizeEmptyBlock + sizeBlockType;

                    //запись id видеофайла к которой производится запись
                    writer.Write((ushort)HeaderBlockType.ScenarioCommand_FROM_VIDEOFILE_ID);
                    writer.Write(sizeBlockVideoFileId);
                    // VideoFile must be non-null for every command.
                    writer.Write(sc.VideoFile.ID);
                    blocksize += minSizeEmptyBlock + sizeBlockVideoFileId;
                    blocksizeCommands += minSizeEmptyBlock + sizeBlockVideoFileId;

                    //запись кадра исполнения
                    writer.Write((ushort)HeaderBlockType.ScenarioCommand_FROM_FRAME);
                    writer.Write(sizeBlockExecuteFrame);
                    // The target frame is captured from the concrete command class before any
                    // writing. It is used only by the PlayFile and PlayCycle target-frame value
                    // and stays 0 for other classes.
                    var executeFrame = sc.ExecuteFrame;
                    UInt32 toFrame = 0;
                    if (sc is PlayCycleCommand)
                    {
                        toFrame = ((PlayCycleCommand)sc).ToFrame;
                    }
                    if (sc is PlayFileCommand) toFrame = ((PlayFileCommand)sc).ToFrame;

                    writer.Write(executeFrame);
                    blocksize += minSizeEmptyBlock + sizeBlockExecuteFrame;
                    blocksizeCommands += minSizeEmptyBlock + sizeBlockExecuteFrame;

                    //если команда, задающая перемещение в ролике, то можно записать ID блоков, в которые происходит перемещение и кадр перемещения
                    //запись id видео-файла к которому выполняется команда
                    if (sizeBlockToFileId != 0)
                    {
                        writer.Write((ushort)HeaderBlockType.ScenarioCommand_TO_VIDEOFILE_ID);
                        writer.Write(sizeBlockToFileId);
                        // These casts depend on Type agreeing with the object's class. A command
                        // whose Type is PlayFile but whose class is not PlayFileCommand throws
                        // InvalidCastException here.
                        if (sc.Type == ScenarioCommandType.PlayFile) writer.Write(((PlayFileCommand)sc).ToFile.ID);
                        if (sc.Type == ScenarioCommandType.PlayCycle) writer.Write(((PlayCycleCommand)sc).ToFile.ID);
                        blocksize += minSizeEmptyBlock + sizeBlockToFileId;
                        blocksizeCommands += minSizeEmptyBlock + sizeBlockToFileId;
                    }

                    //запись кадра к которому выполняется команда
                    if (sizeBlockToFrame != 0)
                    {
                        writer.Write((ushort)HeaderBlockType.ScenarioCommand_TO_FRAME);
                        writer.Write(sizeBlockToFrame);
                        // Both branches write the same toFrame, taken from the matching command
                        // class.
                        if (sc.Type == ScenarioCommandType.PlayFile) writer.Write(toFrame);
                        if (sc.Type == ScenarioCommandType.PlayCycle) writer.Write(toFrame);
                        blocksize += minSizeEmptyBlock + sizeBlockToFrame;
                        blocksizeCommands += minSizeEmptyBlock + sizeBlockToFrame;
                    }

                    //скорость воспроизведения
                    if (sizeBlockToSpeed != 0)
                    {
                        writer.Write((ushort)HeaderBlockType.ScenarioCommand_TO_SPEED);
                        writer.Write(sizeBlockToSpeed);
                        // The speed is converted to float so it fits the declared 4 bytes.
                        writer.Write((float)((PlaySpeedCommand)sc).ToSpeed);
                        blocksize += minSizeEmptyBlock + sizeBlockToSpeed;
                        blocksizeCommands += minSizeEmptyBlock + sizeBlockToSpeed;
                    }

                    //задержка паузы
                    if (sizeBlockPauseDelay != 0)
                    {
                        writer.Write((ushort)HeaderBlockType.ScenarioCommand_TO_DELEY);
                        writer.Write(sizeBlockPauseDelay);
                        // The delay is narrowed to a ushort to fit the 2-byte length.
                        writer.Write((ushort)((PauseCommand)sc).Delay);
                        blocksize += minSizeEmptyBlock + sizeBlockPauseDelay;
                        blocksizeCommands += minSizeEmptyBlock + sizeBlockPauseDelay;
                    }

                    if (sizeBlockIdScenario != 0)
                    {
                        writer.Write((ushort)HeaderBlockType.ScenarioCommand_TO_SCENARIO_ID);
                        writer.Write(sizeBlockIdScenario);
                        // The target is written by ID, so ToScenario must be non-null.
                        writer.Write(((ExecuteScenarioCommand)sc).ToScenario.ID);
                        blocksize += minSizeEmptyBlock + sizeBlockIdScenario;
                        blocksizeCommands += minSizeEmptyBlock + sizeBlockIdScenario;
                    }
                }

                // The command sub-block's length is added to the scenario record's length.
                blocksizeChild += blocksizeCommands;

                // Two separate placeholders are patched, first the scenario length, then the
                // command sub-block length, before returning to the end.
                positionEndBlock = writer.BaseStream.Position;
                writer.BaseStream.Position = positionSizeBlockScenario;
                writer.Write(blocksizeChild);
                writer.BaseStream.Position = positionSizeBlockCommands;
                writer.Write(blocksizeCommands);
                writer.BaseStream.Position = positionEndBlock;
            }

            // Patches the scenario block's total length.
            positionEndBlock = writer.BaseStream.Position;
            writer.BaseStream.Position = positionSizeBlock;
            writer.Write(blocksize);
            writer.BaseStream.Position = positionEndBlock;

            projInfo.ProcessLoadOrSave = 0.1f;

            // This block always has a declared length of 4 and a single int 0 payload, 10 bytes in
            // all.
            writer.Write((ushort)HeaderBlockType.OtherData);
            blocksize = 4;
            writer.Write(blocksize);
            writer.Write(0);
            blocksize += 4;

            //запись видеофайлов
            writer.Write((ushort)HeaderBlockType.Video);
            positionSizeBlock = writer.BaseStream.Position;

            blocksize = 0;  // размер блока будет записан после записи всех его элементов,  обнуляем размер блока

            writer.Write(blocksize);
            // Only videos with a non-null Uri are counted. The loop skips the same videos, so the
            // count matches the records written.
            writer.Write(avsProject.Videos.Count(video => video.Uri != null));  // запишем количество видеофайлов в блоке

            blocksize += 4;

            projInfo.ProcessLoadOrSave = 0.15f;

            foreach (var item in avsProject.Videos)
            {
                if (item.Uri == null) continue;

                // The resolver's formatted URI is stored as its OriginalString, encoded as UTF-8.
                var uri = ToBytes(ApiHelper.UriResolver.GetFormattedUri(item.Uri).OriginalString);

                // Every field except the URL has a fixed payload size. The grid dimensions use 2
                // bytes and the cell size 1.
                uint sizeBlockID = 4;
                uint sizeBlockUri = (uint)uri.Length;
                uint sizeBlockFrames = 4;
                uint sizeBlockDuration = 4;
                uint sizeBlockFrameRate = 4;
                uint sizeBlockVideoWidth = 4;
                uint sizeBlockVideoHeight = 4;
                uint sizeBlockGridSizeX = 2;
                uint sizeBlockCellSize = 1;

                //непосредственная запись данных в блок
                long positionSizeBlockVideo = writer.BaseStream.Position;

                // As with scenarios, this counts payload bytes only, plus the frame sub-block
                // data.
                uint blocksizeChild = 0;

                // Each video record starts with a bare 4-byte length placeholder.
                writer.Write(blocksizeChild);  // размер блока будет записан после записи всех его элементов
                blocksize += 4;

                //id - текущий совпадает с заголовком
                writer.Write((ushort)HeaderBlockType.Video_ID);
                writer.Write(sizeBlockID);
                writer.Write(item.ID);
                blocksize += minSizeEmptyBlock + sizeBlockID;
                blocksizeChild += sizeBlockID;

                //запись пути видеофайла
                if (sizeBlockUri != 0)
                {
                    // The URL is omitted when it encodes to zero bytes.
                    writer.Write((ushort)HeaderBlockType.Video_URL);
                    writer.Write(sizeBlockUri);
                    writer.Write(uri);
                    blocksize += minSizeEmptyBlock + sizeBlockUri;
                    blocksizeChild += sizeBlockUri;
                }

                writer.Write((ushort)HeaderBlockType.Video_DURATION_FRAMES);
                writer.Write(sizeBlockFrames);
                // Frame count cast to a 4-byte uint.
                writer.Write((uint)item.DurationFrames);
                blocksize += minSizeEmptyBlock + sizeBlockFrames;
                blocksizeChild += sizeBlockFrames;

                writer.Write((ushort)HeaderBlockType.Video_DURATION_TIME);
                writer.Write(sizeBlockDuration);
                // Duration is nullable, and .Value throws InvalidOperationException when it has no
                // value. The tick count is cast to a 4-byte uint.
                writer.Write((uint)item.Duration.Value.Ticks);
                blocksize += minSizeEmptyBlock + sizeBlockDuration;
                blocksizeChild += sizeBlockDuration;

                writer.Write((ushort)HeaderBlockType.Video_FRAME_RATE);
                writer.Write(sizeBlockFrameRate);
                // Frame rate is stored as a 4-byte float.
                writer.Write((float)item.FrameRate);
                blocksize += minSizeEmptyBlock + sizeBlockFrameRate;
                blocksizeChild += sizeBlockFrameRate;

                writer.Write((ushort)HeaderBlockType.Video_WIDTH_PIX);
                writer.Write(sizeBlockVideoWidth);
                writer.Write(item.VideoWidth);
                blocksize += minSizeEmptyBlock + sizeBlockVideoWidth;
                blocksizeChild += sizeBlockVideoWidth;

                writer.Write((ushort)HeaderBlockType.Video_HEIGHT_PIX);
                writer.Write(sizeBlockVideoHeight);
                writer.Write(item.VideoHeight);
                blocksize += minSizeEmptyBlock + sizeBlockVideoHeight;
                blocksizeChild += sizeBlockVideoHeight;

                writer.Write((ushort)HeaderBlockType.Video_GRID_WIDTH);
                writer.Write(sizeBlockGridSizeX);
                // Grid width is narrowed to ushort to fit the 2-byte length.
                writer.Write((ushort)item.GridSizeX);
                blocksize += minSizeEmptyBlock + sizeBlockGridSizeX;
                blocksizeChild += sizeBlockGridSizeX;

                writer.Write((ushort)HeaderBlockType.Video_GRID_HEIGHT);
                // Grid height reuses the 2-byte length variable declared for the width.
                writer.Write(sizeBlockGridSizeX);
                writer.Write((UInt16)item.GridSizeY);
                blocksize += minSizeEmptyBlock + sizeBlockGridSizeX;
                blocksizeChild += sizeBlockGridSizeX;

                writer.Write((ushort)HeaderBlockType.Video_GRID_SIZE_CALL);
                writer.Write(sizeBlockCellSize);
                // Cell size is a single byte.
                writer.Write((byte)item.CellSize);
                blocksize += minSizeEmptyBlock + sizeBlockCellSize;
                blocksizeChild += sizeBlockCellSize;

                // Frame markup goes in its own tagged sub-block whose length is patched after all
                // frames are written.
                writer.Write((ushort)HeaderBlockType.Video_FRAME_RLE_CODE);

                long positionSizeBlockFrames = writer.BaseStream.Position;
                uint blocksizeFrames = 0;

                writer.Write(blocksizeFrames);

                //Записываем данные блоков видеофайлов
                var frames = ClearRemovedObjects.ClearFrames(item.Frames, item.DurationFrames);
                // Progress is set to 0.2 here and 0.6 below for each video, so with several videos
                // it cycles between these values.
                projInfo.ProcessLoadOrSave = 0.2f;
                //запись блоков кадров вместо записи закодированных данных пока переведём их в закодированные данные
                var codingFrames = CodingMarkupFrames.Coding(frames);
                projInfo.ProcessLoadOrSave = 0.6f;

                // The frame count is a 4-byte int, taken from the encoded list rather than the raw
                // frames.
                writer.Write(codingFrames.Count);
                blocksizeFrames += 4;

                foreach (var frame in codingFrames)
                {
                    // Each encoded frame starts with its first video frame and a frame count, 4
                    // bytes each.
                    writer.Write((UInt32)frame.StartVideoFrame);
                    blocksizeFrames += 4;

                    writer.Write(frame.CountVideoFrames);
                    blocksizeFrames += 4;

                    // Keeps only markers whose absolute IdActiveObject matches an existing
                    // object's ID cast to short. The signed value is written unchanged, so a
                    // marker of -5 is kept and written as -5 when object 5 exists. The query is
                    // deferred: Count() and the loop below each run it.
                    var markers = from marker in frame.ObjectMapList.Markers
                                  join activeObject in avsProject.ActiveObjects on Math.Abs(marker.IdActiveObject) equals (short)activeObject.ID
                                  select marker;
                    writer.Write(markers.Count());
                    blocksizeFrames += 4;

                    foreach (var marker in markers)
                    {
                        // X, Y and object ID are each counted as 2 bytes.
                        writer.Write(marker.X);
                        blocksizeFrames += 2;

                        writer.Write(marker.Y);
                        blocksizeFrames += 2;

                        writer.Write(marker.IdActiveObject);
                        blocksizeFrames += 2;
                    }

                    // Keeps only maps whose key matches an existing active object's ID. Maps for
                    // deleted objects are dropped, and the count and the loop use the same query.
                    var maps = from map in frame.ObjectMapList
                               join activeObject in avsProject.ActiveObjects on map.Key equals activeObject.ID
                               select map.Value;
                    writer.Write(maps.Count());
                    blocksizeFrames += 4;

                    foreach (var map in maps)
                    {
                        // The object ID is counted as 4 bytes, and the start coordinates as 2
                        // each.
                        writer.Write(map.ObjectId);
                        blocksizeFrames += 4;

                        writer.Write(map.StartX);
                        blocksizeFrames += 2;

                        writer.Write(map.StartY);
                        blocksizeFrames += 2;

                        // Bounds are narrowed to UInt16, 2 bytes each.
                        writer.Write((UInt16)map.MinX);
                        blocksizeFrames += 2;

                        writer.Write((UInt16)map.MinY);
                        blocksizeFrames += 2;

                        writer.Write((UInt16)map.MaxX);
                        blocksizeFrames += 2;

                        writer.Write((UInt16)map.MaxY);
                        blocksizeFrames += 2;

                        // Every map must actually be a StretchMap, or this cast throws. The entry
                        // count is a 4-byte uint.
                        writer.Write((UInt32)((StretchMap)map).Map.Count);
                        blocksizeFrames += 4;

                        foreach (var block in ((StretchMap)map).Map)
                        {
                            // Each entry always writes its 2-byte Start.
                            writer.Write(block.Start);
                            blocksizeFrames += 2;

                            // End is written only for non-empty entries, so an empty entry takes 2
                            // bytes and a filled one 4. Entries [empty, (10,20), empty] therefore
                            // take 2 + 4 + 2 = 8 bytes.
                            if (block.Start != MarkupBlock.EmptyBlock)
                            {
                                writer.Write(block.End);
                                blocksizeFrames += 2;
                            }
                        }
                    }
                }

                // Patches the frame sub-block length. The block total gains the 6-byte overhead
                // plus the frame bytes, while the per-video length gains only the frame bytes.
                positionEndData = writer.BaseStream.Position;
                writer.BaseStream.Position = positionSizeBlockFrames;
                writer.Write(blocksizeFrames);
                blocksize += minSizeEmptyBlock + blocksizeFrames;
                blocksizeChild += blocksizeFrames;

                // Next, the per-video record length is patched.
                writer.BaseStream.Position = positionSizeBlockVideo;
                writer.Write(blocksizeChild);

                // Returns to the end of the frame data so the next video is appended after it.
                writer.BaseStream.Position = positionEndData;
            }

            // Patches the video block length, then returns to the end. The closing int that
            // follows sits outside every block length.
            positionEndData = writer.BaseStream.Position;
            writer.BaseStream.Position = positionSizeBlock;
            writer.Write(blocksize);
            writer.BaseStream.Position = positionEndData;

            //записываем, что всё записано 
            writer.Write(777);

            // Progress reaches 1 only when the write completes. An exception leaves the last
            // checkpoint value in place.
            projInfo.ProcessLoadOrSave = 1f;
        }

        /// <summary>
        /// Sets or clears one flag through the SetFlag and ClearFlag helpers, writing the result
        /// back through the ref parameter so several calls build up one value.
        /// </summary>
        private static void UpdateOption(ref ActiveObjectLinkOptions options, ActiveObjectLinkOptions flag, bool value)
        {
            options = value ? options.SetFlag(flag) : options.ClearFlag(flag);
        }

        /// <summary>
        /// Null and empty strings both yield an empty array, so callers can use the length directly
        /// as a size. Strings are UTF-8 with no preamble, terminator or length prefix. Byte counts
        /// can exceed character counts: "é" becomes 2 bytes.
        /// </summary>
        private static byte[] ToBytes(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return Encoding.GetEncoding("utf-8").GetBytes("");
            }
            return Encoding.GetEncoding("utf-8").GetBytes(str);
        }

    }
}
