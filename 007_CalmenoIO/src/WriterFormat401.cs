/*
 * Serializes an AvsProject to a stream as a fixed header followed by tagged chunks for active
 * objects, scenarios, a small fixed block and video files with frame markup, ending with a 4-byte
 * int. Most chunks and elements first write a zero size, count the bytes they emit, then seek back
 * to patch the real size, so the stream must be seekable. While active objects are written, each
 * Frame object gets a temporary scenario built from the start scenario's commands by
 * AutoCreateScenario, UpdateCommands and GetNextFrameCommands. ClearScenario removes these after
 * the files chunk. Progress goes to ProjectInfo.ProcessLoadOrSave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Calmeno.Editor.ViewModel;
using Calmeno.Api;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using ScenarioCommands = Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Markup;

namespace Calmeno.IO
{
    /// <summary>
    /// All members are static. A save changes state held elsewhere: scenario FirstFile defaults,
    /// temporary scenarios and their links, and the progress value in ProjectInfo.
    /// </summary>
    public class WriterFormat401
    {
        /// <summary>
        /// Saves with a fresh ProjectInfo, so the progress values set during the save are not
        /// visible to the caller.
        /// </summary>
        public static void Writer(Stream stream, AvsProject avsProject)
        {
            Writer(stream, avsProject, new ProjectInfo());
        }

        /// <summary>
        /// Обходим структуру проект, преабразуем и записываем в файл
        /// </summary>
        /// <param name="stream">Поток куда записывать проделанную работу</param>
        /// <param name="avsProject">Проект (Активные обьекты, Сценарии, Видео)</param>
        public static void Writer(Stream stream, AvsProject avsProject, ProjectInfo projInfo)
        {
            // Progress is a fraction from 0 to 1. It is raised at fixed points: 0.05 after active
            // objects, 0.1 after scenarios, 0.15, 0.2 and 0.6 inside the files chunk, and 1 at the
            // end. It is not proportional to the work done.
            projInfo.ProcessLoadOrSave = 0;

            // Running byte count of the current chunk's body, meaning everything after its 4-byte
            // size field. It is reset for each chunk and patched into that field once the chunk is
            // done.
            UInt32 chunkSize = 0; 
            // posStart remembers where a chunk's size field sits. posEnd saves the write position
            // while the writer seeks back to patch that field.
            Int64 posStart = 0, posEnd = 0;
            // Every tagged field in the chunks is a UInt16 tag followed by a UInt32 payload size,
            // so each adds 6 bytes on top of its payload.
            const UInt32 HEADER_CHUNK_LENGTH = 2 + 4;


            // BinaryWriter writes integers little-endian. The writer is not disposed here, so the
            // stream stays with the caller. The stream must allow setting Position, because sizes
            // are patched after their content.
            BinaryWriter bw = new BinaryWriter(stream);

            #region File Header Chunk

            // The fixed header holds, in order: 2 signature bytes, a 4-byte reserved int, 3
            // version bytes, a 4-byte flags int, a 64-byte authors field, a 256-byte description
            // field, the start scenario ID and 16 zero bytes. It has no tags or sizes, so readers
            // depend on these fixed widths.
            byte[] signature = new byte[2];
            signature[0] = 0x2A;
            signature[1] = 0x88;
            bw.Write(signature[0]);
            bw.Write(signature[1]);
            Int32 reserved = 0;
            bw.Write(reserved);

            byte[] version = new byte[3]; // 4.0.1
            version[0] = 4;
            version[1] = 0;
            version[2] = 1;
            bw.Write(version);

            Int32 flags = 0;
            bw.Write(flags);

            // The authors text is copied into a zero-filled 64-byte field only when its UTF-8 form
            // fits. A longer value is not truncated but dropped, leaving all 64 bytes zero.
            // Shorter text is zero-padded: "abc" gives 3 bytes, then 61 zeros.
            byte[] fieldAuthors = new byte[64];
            byte[] fieldAuthorsTemp = ToBytes(avsProject.Authors);
            if (fieldAuthorsTemp.Length <= fieldAuthors.Length)
                for (int i = 0; i < fieldAuthorsTemp.Length; i++) fieldAuthors[i] = fieldAuthorsTemp[i];
            bw.Write(fieldAuthors);

            // The same rule applies here with a 256-byte field for the Descriptions text. A UTF-8
            // form of 257 bytes or more leaves the whole field zero.
            byte[] fieldName = new byte[256];
            byte[] fieldNameTemp = ToBytes(avsProject.Descriptions);
            if (fieldNameTemp.Length <= fieldName.Length)
                for (int i = 0; i < fieldNameTemp.Length; i++) fieldName[i] = fieldNameTemp[i];
            bw.Write(fieldName);

            // StartScenario must be non-null here. Its ID is written again as the first scenario
            // of the scenarios chunk.
            bw.Write(avsProject.StartScenario.ID);

            byte[] fieldReserv = new byte[16];
            bw.Write(fieldReserv);

            #endregion

            #region Active Objects Chunk

            // Chunk layout is a UInt16 type tag, then a UInt32 body size, then the body. The size
            // is written as 0 now and patched after the loop. The body starts with a 4-byte object
            // count.
            bw.Write((UInt16)HeaderBlockType.AciveObject); // AVS_ACTIVE_OBJECTS
            posStart = bw.BaseStream.Position;
            bw.Write(chunkSize);

            // Count is an int, written as 4 bytes, and is the first thing counted in chunkSize.
            bw.Write(avsProject.ActiveObjects.Count);
            chunkSize += 4;

            foreach (ActiveObject activeObject in avsProject.ActiveObjects)
            {
                // Null and empty strings both give an empty array through ToBytes, so the matching
                // optional field is skipped later.
                byte[] Title = ToBytes(activeObject.Title);
                byte[] Description = ToBytes(activeObject.Description);
                String lurl = "";

                // Must run before the switch below. For Frame it creates the
                // automatic scenario and assigns activeObject.Scenario, whose ID is then written
                // as the link target.
                AutoCreateScenario(avsProject, activeObject);

                // Only the scenario link types and Web carry a target. All other types
                // give an empty string, so the URL field is skipped.
                switch (activeObject.Type)
                {
                    case ActiveObjectLinkType.Empty:  lurl = ""; break;
                    case ActiveObjectLinkType.Avs: lurl = ""; break;
                    case ActiveObjectLinkType.Web:  lurl = activeObject.URL; break;
                    case ActiveObjectLinkType.Scenario:  lurl = activeObject.Scenario.ID.ToString(); break;
                    case ActiveObjectLinkType.Streaming:  lurl = ""; break;
                    case ActiveObjectLinkType.Frame:  lurl = activeObject.Scenario.ID.ToString(); break;
                    default: lurl = ""; break;
                }
                
                // The URL field holds either the Web address or, for Scenario and Frame links, the
                // linked scenario's ID as decimal text. A Scenario link therefore needs
                // activeObject.Scenario to be set.
                byte[] URL = ToBytes(lurl);
                byte[] PopupContent = ToBytes(activeObject.PopupContent);
                byte[] SidebarContent = ToBytes(activeObject.SidebarContent);

                // The sizes below are payload sizes only. The fixed fields (ID 4, type 2, options
                // 2) are always written. The variable ones are written only when their size is
                // non-zero.
                UInt32 chunkHeaderSize = HEADER_CHUNK_LENGTH;
                UInt32 fieldIDSize = 4;
                UInt32 fieldTitleSize = (UInt32)Title.Length;
                UInt32 fieldDescriptionSize = (UInt32)Description.Length;
                UInt32 fieldTypeSize = 2;
                UInt32 fieldOptionsSize = 2;
                UInt32 fieldURLSize = (UInt32)URL.Length;
                UInt32 fieldPopupSize = (UInt32)PopupContent.Length;
                UInt32 fieldSidebarSize = (UInt32)SidebarContent.Length;

                // The element size sums payloads only, without the 6-byte tag and size headers,
                // and is known up front because every length is already computed. Example: a
                // 2-byte title with nothing else optional gives 4 + 2 + 2 + 2 = 10. For the same
                // object chunkSize grows by 4 + (6+4) + (6+2) + (6+2) + (6+2) = 38.
                UInt32 element =
                        fieldIDSize +
                        fieldTitleSize +
                        fieldDescriptionSize +
                        fieldTypeSize +
                        fieldOptionsSize +
                        fieldURLSize +
                        fieldPopupSize +
                        fieldSidebarSize;

                // Written before the element's fields. Scenarios and videos instead patch their
                // element size afterwards.
                bw.Write(element);
                chunkSize += 4;

                // AVS_ACTIVE_OBJECT
                bw.Write((UInt16)HeaderBlockType.AciveObject_ID);
                bw.Write(fieldIDSize);
                bw.Write(activeObject.ID);
                // Each field adds its 6-byte header plus its payload to chunkSize. The 4-byte
                // element-size prefix was already counted above.
                chunkSize += HEADER_CHUNK_LENGTH + fieldIDSize;

                // AVS_ACTIVE_OBJECT_TITLE
                if (fieldTitleSize != 0)
                {
                    bw.Write((UInt16)HeaderBlockType.AciveObject_NAME);
                    bw.Write(fieldTitleSize);
                    bw.Write(Title);
                    chunkSize += chunkHeaderSize + fieldTitleSize;
                }

                // AVS_ACTIVE_OBJECT_DESCRIPTION
                if (fieldDescriptionSize != 0)
                {
                    bw.Write((UInt16)HeaderBlockType.AciveObject_DESCRIPTION);
                    bw.Write(fieldDescriptionSize);
                    bw.Write(Description);
                    chunkSize += chunkHeaderSize + fieldDescriptionSize;
                }

                // AVS_ACTIVE_OBJECT_TYPE
                bw.Write((UInt16)HeaderBlockType.AciveObject_LINK_TYPE);
                bw.Write(fieldTypeSize);
                // Frame is always stored as type 3, whatever its enum value. Every
                // other type is stored as its enum value in 2 bytes.
                if (activeObject.Type == ActiveObjectLinkType.Frame)
                {
                    bw.Write((Int16)3);
                    chunkSize += chunkHeaderSize + fieldTypeSize;
                }
                else
                {
                    bw.Write((Int16)activeObject.Type);
                    chunkSize += chunkHeaderSize + fieldTypeSize;
                }

                // AVS_ACTIVE_OBJECT_OPTIONS
                ActiveObjectLinkOptions options =ActiveObjectLinkOptions.None;
                UpdateOption(ref options, ActiveObjectLinkOptions.External, true);
                UpdateOption(ref options, ActiveObjectLinkOptions.Hidden, false);
                UpdateOption(ref options, ActiveObjectLinkOptions.LinkInPopup, activeObject.LinkInPopup);
                UpdateOption(ref options, ActiveObjectLinkOptions.LinkInSidebar, activeObject.LinkInSidebar);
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

                // The options field always holds 2 bytes, so the flags are written as UInt16.
                bw.Write((UInt16)HeaderBlockType.AciveObject_LINK_OPTIONS);
                bw.Write(fieldOptionsSize);
                bw.Write((UInt16)options);

                chunkSize += chunkHeaderSize + fieldOptionsSize;

                // AVS_ACTIVE_OBJECT_URL
                if (fieldURLSize != 0)
                {
                    // The URL, popup and sidebar fields are written only when their UTF-8 payload
                    // is non-empty, so a reader must treat an absent field as empty.
                    bw.Write((UInt16)HeaderBlockType.AciveObject_LINK_VALUE);
                    bw.Write(fieldURLSize);
                    bw.Write(URL);
                    chunkSize += chunkHeaderSize + fieldURLSize;
                }

                // AVS_ACTIVE_OBJECT_POPUP
                if (fieldPopupSize != 0)
                {
                    bw.Write((UInt16)HeaderBlockType.AciveObject_POPUP);
                    bw.Write(fieldPopupSize);
                    bw.Write(PopupContent);
                    chunkSize += chunkHeaderSize + fieldPopupSize;
                }

                // AVS_ACTIVE_OBJECT_SIDEBAR
                if (fieldSidebarSize != 0)
                {
                    bw.Write((UInt16)HeaderBlockType.AciveObject_SIDEBAR);
                    bw.Write(fieldSidebarSize);
                    bw.Write(SidebarContent);
                    chunkSize += chunkHeaderSize + fieldSidebarSize;
                }
                
            }

            // Seek back to the size placeholder after the chunk tag, write the final body size,
            // then return to the end so the next chunk follows directly. Every size written before
            // its content uses this pattern.
            posEnd = bw.BaseStream.Position;
            bw.BaseStream.Position = posStart;
            bw.Write(chunkSize);
            bw.BaseStream.Position = posEnd;

            #endregion

            projInfo.ProcessLoadOrSave = 0.05f;

            #region Scenarios Chunk

            // Same chunk layout as active objects, with its own size placeholder and a reset byte
            // count.
            bw.Write((UInt16)HeaderBlockType.Scenario);  // AVS_SCENARIOS
            posStart = bw.BaseStream.Position;

            chunkSize = 0;

            bw.Write(chunkSize);

            // The count is one more than Scenarios because StartScenario is written first.
            // Scenarios now also holds the automatic scenarios just added for Frame objects, so
            // this chunk must come after the active objects chunk.
            bw.Write(avsProject.Scenarios.Count+1);
            chunkSize += 4;

            // The start scenario comes first, then the project's scenarios in their stored order.
            ScenarioList avsScenarios = new ScenarioList();
            avsScenarios.Add(avsProject.StartScenario);
            foreach (Scenario scenario in avsProject.Scenarios)
            {
                avsScenarios.Add(scenario);
            }

            foreach (var s in avsScenarios)
            {
                Scenario scenario = s;
                byte[] Name = ToBytes(scenario.Name);
                byte[] Description = ToBytes(scenario.Description);

                UInt32 chunkHeaderSize = HEADER_CHUNK_LENGTH;
                UInt32 fieldIDSize = 4;
                UInt32 fieldNameSize = (UInt32)Name.Length;
                UInt32 fieldDescriptionSize = (UInt32)Description.Length;
                UInt32 fieldFileSize = 4;
                UInt32 fieldFrameSize = 4;

                
                // The scenario's element size covers the payloads of its ID, name, description,
                // start file and start frame, plus the whole command block as counted in
                // commandElement. It is written as 0 now and patched after the commands.
                UInt32 element = 0;

                // Remembered so the element size can be rewritten once the command block's length
                // is known.
                Int64 posElementSizeStart = bw.BaseStream.Position;
                bw.Write(element);
                chunkSize += 4;


                // AVS_SCENARIO_ID
                bw.Write((UInt16)HeaderBlockType.Scenario_ID);
                bw.Write(fieldIDSize);
                bw.Write(scenario.ID);
                chunkSize += HEADER_CHUNK_LENGTH + fieldIDSize;

                element += fieldIDSize;

                // AVS_SCENARIO_NAME
                if (fieldNameSize != 0)
                {
                    bw.Write((UInt16)HeaderBlockType.Scenario_NAME);
                    bw.Write(fieldNameSize);
                    bw.Write(Name);
                    chunkSize += chunkHeaderSize + fieldNameSize;

                    element += fieldNameSize;
                }

                // AVS_SCENARIO_DESCRIPTION
                if (fieldDescriptionSize != 0)
                {
                    bw.Write((UInt16)HeaderBlockType.Scenario_DESCRIPTION);
                    bw.Write(fieldDescriptionSize);
                    bw.Write(Description);
                    chunkSize += chunkHeaderSize + fieldDescriptionSize;

                    element += fieldDescriptionSize;
                }

                bw.Write((UInt16)HeaderBlockType.Scenario_STARTVIDEOFILE_ID);
                bw.Write(fieldFileSize);
                // A scenario without a start file is given the selected video of
                // AvsProject.CurrentProject, not of avsProject. The change stays on the scenario
                // after saving. If that video is also null, ID 0 is written.
                if (scenario.FirstFile == null) scenario.FirstFile = AvsProject.CurrentProject.Videos.SelectedItem;
                bw.Write(scenario.FirstFile != null ? scenario.FirstFile.ID : 0);
                chunkSize += chunkHeaderSize + fieldFileSize;

                element += fieldFileSize;

                bw.Write((UInt16)HeaderBlockType.Scenario_STARTFRAME);
                bw.Write(fieldFrameSize);
                // The start frame always takes the 4-byte field declared above.
                bw.Write(scenario.FirstFrame);
                chunkSize += chunkHeaderSize + fieldFrameSize;

                element += fieldFrameSize;

                // The command block is a tag and a UInt32 size patched later. It then holds a
                // 4-byte command count and, per command, a UInt16 payload total followed by tagged
                // fields.
                bw.Write((UInt16)HeaderBlockType.Scenario_COMMANDS); // COMMAND CHUNK

                UInt32 commandElement = 0;
                Int64 posCommandElementSizeStart = bw.BaseStream.Position;

                bw.Write(commandElement);

                List<ScenarioCommands.ScenarioCommand> commands;

                // The start scenario's commands come from
                // AutoCreateScenarioCommand.SortCommandScenario. Every other scenario keeps its
                // stored command order.
                if (scenario == avsProject.StartScenario)
                {
                    commands = Calmeno.Editor.ViewModel.AutoCreateScenarioCommand.SortCommandScenario(scenario);
                }
                else
                {
                    commands = scenario.Commands.ToList();
                }

                bw.Write(commands.Count);
                // The 6 covers the Scenario_COMMANDS tag and its size field; the 4 covers the
                // command count.
                chunkSize += chunkHeaderSize + 4;

                // Unlike element, commandElement counts the block's contents including field
                // headers: the count, each command's 2-byte prefix, and each tagged field's 6-byte
                // header plus payload. It excludes its own tag and size field.
                commandElement += 4;

                foreach (var _command in commands)
                {
                    // A command's payload total without field headers. Every command has type 1,
                    // from-file 4 and from-frame 4; the rest depend on its type. Totals: PlayFile
                    // or PlayCycle 17, PlaySpeed 13, ExecScenario 13, Pause 11, any other type 9.
                    UInt16 commandCompress = 0;

                    ScenarioCommands.ScenarioCommand command = _command;
                    UInt32 commandElementType = 1;    // Тип структуру команды (После указатель пропуска части дескриптора)
                    UInt32 commandElementFile = 4;    // целевой ролик команды 
                    UInt32 commandElementFrame = 4;    // целевой кадр команды 

                    UInt32 commandElementToFile;
                    UInt32 commandElementToFrame;

                    // Only PlayFile and PlayCycle carry a target file and frame. A size of 0 makes
                    // the matching field be skipped below.
                    if (command.Type == ScenarioCommandType.PlayFile || command.Type == ScenarioCommandType.PlayCycle)
                    {
                        commandElementToFile = 4;    // целевой файл команды
                        commandElementToFrame = 4;    // целевой кадр команды
                    }
                    else
                    {
                        commandElementToFile = 0;    // целевой файл команды
                        commandElementToFrame = 0;    // целевой кадр команды
                    }

                    UInt32 commandElementSpeed;

                    if (command.Type == ScenarioCommandType.PlaySpeed)
                    {
                        commandElementSpeed = 4;    // целевая скорость команды
                    }
                    else
                        commandElementSpeed = 0;

                    UInt32 commandElementPause;

                    if (command.Type == ScenarioCommandType.Pause)
                    {
                        commandElementPause = 2;    // целевой таймаут команды
                    }
                    else commandElementPause = 0; 

                    UInt32 commandElementScenario;

                    if (command.Type == ScenarioCommandType.ExecScenario)
                    {
                        commandElementScenario = 4;    // целевой сценарий команды
                    }
                    else
                        commandElementScenario = 0;

                 

                    commandCompress = (UInt16)(commandElementType +
                                                commandElementFile +
                                                commandElementFrame +
                                                commandElementToFile +
                                                commandElementToFrame +
                                                commandElementSpeed +
                                                commandElementPause +
                                                commandElementScenario);

                    // This UInt16 prefix precedes the command's fields and counts as 2 bytes in
                    // both totals.
                    bw.Write(commandCompress);
                    chunkSize += 2;
                    commandElement += 2;
                    
                    bw.Write((UInt16)HeaderBlockType.ScenarioCommand_TYPE);
                    bw.Write(commandElementType);
                    // The command type is stored as a single byte, matching commandElementType.
                    bw.Write((byte)command.Type);
                    chunkSize += chunkHeaderSize + commandElementType;
                    commandElement += chunkHeaderSize + commandElementType;

                    bw.Write((UInt16)HeaderBlockType.ScenarioCommand_FROM_VIDEOFILE_ID);
                    bw.Write(commandElementFile);
                    // Every command must have VideoFile set; its ID fills the 4-byte from-file
                    // field.
                    bw.Write(command.VideoFile.ID);
                    chunkSize += chunkHeaderSize + commandElementFile;
                    commandElement += chunkHeaderSize + commandElementFile;

                    bw.Write((UInt16)HeaderBlockType.ScenarioCommand_FROM_FRAME);
                    bw.Write(commandElementFrame);
                    bw.Write(command.ExecuteFrame);
                    chunkSize += chunkHeaderSize + commandElementFrame;
                    commandElement += chunkHeaderSize + commandElementFrame;

                    if (commandElementToFile != 0)
                    {
                        
                        bw.Write((UInt16)HeaderBlockType.ScenarioCommand_TO_VIDEOFILE_ID);
                        bw.Write(commandElementToFile);
                        // Only one of these two writes runs, because this block is entered only
                        // for these two types.
                        if (command.Type == ScenarioCommandType.PlayFile) bw.Write(((PlayFileCommand)command).ToFile.ID);
                        if (command.Type == ScenarioCommandType.PlayCycle) bw.Write(((PlayCycleCommand)command).ToFile.ID);

                        chunkSize += chunkHeaderSize + commandElementToFile;
                        commandElement += chunkHeaderSize + commandElementToFile;
                    }

                    if (commandElementToFrame != 0)
                    {
                        bw.Write((UInt16)HeaderBlockType.ScenarioCommand_TO_FRAME);
                        bw.Write(commandElementToFrame);
                        if (command.Type == ScenarioCommandType.PlayFile) bw.Write(((PlayFileCommand)command).ToFrame);
                        if (command.Type == ScenarioCommandType.PlayCycle) bw.Write(((PlayCycleCommand)command).ToFrame);

                        chunkSize += chunkHeaderSize + commandElementToFrame;
                        commandElement += chunkHeaderSize + commandElementToFrame;
                    }

                    if (commandElementSpeed != 0)
                    {
                        bw.Write((UInt16)HeaderBlockType.ScenarioCommand_TO_SPEED);
                        bw.Write(commandElementSpeed);
                        // The target speed is stored as a 4-byte float.
                        bw.Write((float)((PlaySpeedCommand)command).ToSpeed);

                        chunkSize += chunkHeaderSize + commandElementSpeed;
                        commandElement += chunkHeaderSize + commandElementSpeed;
                    }

                    if (commandElementPause != 0)
                    {
                        bw.Write((UInt16)HeaderBlockType.ScenarioCommand_TO_DELEY);
                        bw.Write(commandElementPause);
                        // The delay is stored as UInt16, matching its 2-byte size.
                        bw.Write((UInt16)((PauseCommand)command).Delay);

                        chunkSize += chunkHeaderSize + commandElementPause;
                        commandElement += chunkHeaderSize + commandElementPause;
                    }

                    if (commandElementScenario != 0)
                    {
                        bw.Write((UInt16)HeaderBlockType.ScenarioCommand_TO_SCENARIO_ID);
                        bw.Write(commandElementScenario);
                        // ToScenario must be set; only its ID is stored.
                        bw.Write(((ExecuteScenarioCommand)command).ToScenario.ID);

                        chunkSize += chunkHeaderSize + commandElementScenario;
                        commandElement += chunkHeaderSize + commandElementScenario;
                    }
                }

                    // The command block's length is added to the scenario's element size. Then
                    // both placeholders are patched: element at the element start, and
                    // commandElement just after the Scenario_COMMANDS tag. The writer then returns
                    // to the end.
                    element += commandElement;

                    posEnd = bw.BaseStream.Position;

                    bw.BaseStream.Position = posElementSizeStart;
                    bw.Write(element);

                    bw.BaseStream.Position = posCommandElementSizeStart;
                    bw.Write(commandElement);
                    bw.BaseStream.Position = posEnd;

                  

            }

            // Patch the scenarios chunk size the same way.
            posEnd = bw.BaseStream.Position;
            bw.BaseStream.Position = posStart;
            bw.Write(chunkSize);
            bw.BaseStream.Position = posEnd;
            #endregion

            projInfo.ProcessLoadOrSave = 0.1f;

            #region Calculator Chunk
            // This block's size is written directly as 4, with no patching, and its body is one
            // zero int.
            bw.Write((UInt16)HeaderBlockType.OtherData);
            chunkSize = 4;
            bw.Write(chunkSize);
            bw.Write(0);
            chunkSize += 4;
            #endregion

            #region Files Chunk

            // Same chunk layout. The body starts with the count of videos that have a Uri.
            bw.Write((UInt16)HeaderBlockType.Video);  // AVS_FILES
            posStart = bw.BaseStream.Position;

            chunkSize = 0;

            bw.Write(chunkSize);

            // This count uses the same Uri != null filter as the loop below. Both must stay in
            // step, or a reader would expect a different number of elements than were written.
            bw.Write(avsProject.Videos.Count(video => video.Uri != null));
            chunkSize += 4;

            projInfo.ProcessLoadOrSave = 0.15f;
            
            foreach (VideoFile video in avsProject.Videos)
            {
                // A video without a file (a new project's before Add video) is left out, as
                // 4.0.2 and 4.0.3 do.
                if (video.Uri == null) continue;

                // The path is taken from the resolver's formatted URI, not from video.Uri directly,
                // and stored as UTF-8. An empty result omits the path field.
                byte[] Path = ToBytes(ApiHelper.UriResolver.GetFormattedUri(video.Uri).OriginalString); // UTF8
                
                // Payload sizes. Only the path varies, and its field is skipped when the path is
                // empty.
                UInt32 chunkHeaderSize = HEADER_CHUNK_LENGTH;
                UInt32 fieldIDSize = 4;
                UInt32 fieldPathSize = (UInt32)Path.Length;
                UInt32 fieldDurationSize = 4;
                UInt32 fieldDurationTicksSize = 4;
                UInt32 fieldRateSize = 4;      
                UInt32 fieldSizeXSize = 4;      
                UInt32 fieldSizeYSize = 4;        
                UInt32 fieldGridSizeXSize = 2;    
                UInt32 fieldGridSizeYSize = 2;    
                UInt32 fieldPixelSizeSize = 1;    

                // The element size covers field payloads and the markup body, without headers. It
                // is patched once the markup has been written.
                UInt32 element = 0;

                Int64 posElementStart = bw.BaseStream.Position;

                bw.Write(element);
                chunkSize += 4;

                // AVS_FILE
                bw.Write((UInt16)HeaderBlockType.Video_ID);
                bw.Write(fieldIDSize);
                bw.Write(video.ID);
                chunkSize += HEADER_CHUNK_LENGTH + fieldIDSize;
                element += fieldIDSize;


                if (fieldPathSize != 0)
                {
                    bw.Write((UInt16)HeaderBlockType.Video_URL);
                    bw.Write(fieldPathSize);
                    bw.Write(Path);
                    chunkSize += chunkHeaderSize + fieldPathSize;
                    element += fieldPathSize;
                }

                bw.Write((UInt16)HeaderBlockType.Video_DURATION_FRAMES);
                bw.Write(fieldDurationSize);
                // The frame count is stored as UInt32.
                bw.Write((UInt32)video.DurationFrames);
                chunkSize += chunkHeaderSize + fieldDurationSize;
                element += fieldDurationSize;

                bw.Write((UInt16)HeaderBlockType.Video_DURATION_TIME);
                bw.Write(fieldDurationTicksSize);
                // Duration.Value supplies the tick count, which is stored in 4 bytes.
                bw.Write((UInt32)video.Duration.Value.Ticks);
                chunkSize += chunkHeaderSize + fieldDurationTicksSize;
                element += fieldDurationTicksSize;

                bw.Write((UInt16)HeaderBlockType.Video_FRAME_RATE);
                bw.Write(fieldRateSize);
                bw.Write((float)video.FrameRate);
                chunkSize += chunkHeaderSize + fieldRateSize;
                element += fieldRateSize;

                bw.Write((UInt16)HeaderBlockType.Video_WIDTH_PIX);
                bw.Write(fieldSizeXSize);
                bw.Write(video.VideoWidth);
                chunkSize += chunkHeaderSize + fieldSizeXSize;
                element += fieldSizeXSize;

                bw.Write((UInt16)HeaderBlockType.Video_HEIGHT_PIX);
                bw.Write(fieldSizeYSize);
                bw.Write(video.VideoHeight);
                chunkSize += chunkHeaderSize + fieldSizeYSize;
                element += fieldSizeYSize;

                bw.Write((UInt16)HeaderBlockType.Video_GRID_WIDTH);
                bw.Write(fieldGridSizeXSize);
                // Grid sizes are stored as UInt16 and the cell size as one byte, matching their
                // declared field sizes.
                bw.Write((UInt16)video.GridSizeX);
                chunkSize += chunkHeaderSize + fieldGridSizeXSize;
                element += fieldGridSizeXSize;

                bw.Write((UInt16)HeaderBlockType.Video_GRID_HEIGHT);
                bw.Write(fieldGridSizeYSize);
                bw.Write((UInt16)video.GridSizeY);
                chunkSize += chunkHeaderSize + fieldGridSizeYSize;
                element += fieldGridSizeYSize;

                bw.Write((UInt16)HeaderBlockType.Video_GRID_SIZE_CALL);
                bw.Write(fieldPixelSizeSize);
                bw.Write((byte)video.CellSize);
                chunkSize += chunkHeaderSize + fieldPixelSizeSize;
                element += fieldPixelSizeSize;

                // The markup field is this tag, then a UInt32 size placeholder patched after the
                // frames, then the coded frame list.
                bw.Write((UInt16)HeaderBlockType.Video_FRAME_RLE_CODE); // AVS_FILE_FRAMES_MARKUP, // void

                UInt32 elementMarkup = 0;
                Int64 posElementMarkupStart = bw.BaseStream.Position;

                // Пишем размер

                bw.Write(elementMarkup);

                // These progress values are set per video. With several videos, progress swings
                // back and forth between 0.2 and 0.6 rather than growing across files.
                projInfo.ProcessLoadOrSave = 0.2f;

                // Frames are cleaned against DurationFrames before coding. The coded list, not
                // video.Frames, decides what is written.
                var frames = ClearRemovedObjects.ClearFrames(video.Frames, video.DurationFrames);
                // Each item of the coded list is written with a start frame and a frame count,
                // followed by its markers and maps.
                var markupList = CodingMarkupFrames.Coding(frames);

                projInfo.ProcessLoadOrSave = 0.6f;

                bw.Write(markupList.Count); // Количество фреймов
                elementMarkup += 4;

                // Обходим разметку

                foreach (var frame in markupList)
                {
                    bw.Write((UInt32)frame.StartVideoFrame); // Начальный кадр
                    elementMarkup += 4;
                    bw.Write(frame.CountVideoFrames); // Количество кадров
                    elementMarkup += 4;

                    // The join keeps only markers whose IdActiveObject equals a current active
                    // object's ID cast to Int16. Markers of objects no longer in the project are
                    // not written.
                    var markersList = from marker in frame.ObjectMapList.Markers join activeObject in avsProject.ActiveObjects on marker.IdActiveObject equals ((Int16)activeObject.ID) select marker;

                    // Count() runs the query, and the foreach below runs it again over the same
                    // data, so the count matches the markers written.
                    bw.Write(markersList.Count()); // Пишем количество активных объектов у фрейма 
                    elementMarkup += 4;

                    foreach (Marker marker in markersList)
                    {
                        // X and Y take 2 bytes each, as counted in elementMarkup.
                        bw.Write(marker.X);
                        elementMarkup += 2;
                        bw.Write(marker.Y);
                        elementMarkup += 2;
                    }

                    // Maps are filtered the same way: only entries keyed by a current active
                    // object's ID are kept, and only their values are written.
                    var mapsList = from map in frame.ObjectMapList join activeObject in avsProject.ActiveObjects on map.Key equals activeObject.ID select map.Value;

                    bw.Write(mapsList.Count()); // Количество карт разметки
                    elementMarkup += 4;

                    foreach (ObjectMap map in mapsList)
                    {
                        // Each map is the object ID (4), start X and Y (2 each), MinX, MinY, MaxX
                        // and MaxY as UInt16, then a UInt32 block count and the blocks. The fixed
                        // part is 4 + 2 + 2 + 8 + 4 = 20 bytes.
                        bw.Write(map.ObjectId);
                        elementMarkup += 4;

                        bw.Write(map.StartX);
                        elementMarkup += 2;
                        bw.Write(map.StartY);
                        elementMarkup += 2;

                        bw.Write((UInt16)map.MinX);
                        elementMarkup += 2;
                        bw.Write((UInt16)map.MinY);
                        elementMarkup += 2;

                        bw.Write((UInt16)map.MaxX);
                        elementMarkup += 2;
                        bw.Write((UInt16)map.MaxY);
                        elementMarkup += 2;

                        bw.Write((UInt32)map.Map.Count);
                        elementMarkup += 4;

                        foreach (MarkupBlock block in map.Map)
                        {
                            // A block is its Start value, plus End only when Start is not the
                            // EmptyBlock marker, so a reader must test Start before reading End.
                            // Example: one empty block and one block from 3 to 7 take 2 + 4 = 6
                            // bytes.
                            bw.Write(block.Start);
                            elementMarkup += 2;
                            if (block.Start != MarkupBlock.EmptyBlock)
                            {
                                bw.Write(block.End);
                                elementMarkup += 2;
                            }
                        }
                    }
                }

                // The markup size is patched first. The element size comes after, because it needs
                // elementMarkup added.
                posEnd = bw.BaseStream.Position;

                bw.BaseStream.Position = posElementMarkupStart;
                bw.Write(elementMarkup);

                // The 6 counts the markup tag and its size field. element gets only the markup
                // body, following its payload-only rule.
                chunkSize += chunkHeaderSize + elementMarkup;
                element += elementMarkup;

                bw.BaseStream.Position = posElementStart;
                bw.Write(element);

                bw.BaseStream.Position = posEnd;

            }



            // Patch the files chunk size the same way as the others.
            posEnd = bw.BaseStream.Position;

            bw.BaseStream.Position = posStart;
            bw.Write(chunkSize);

            bw.BaseStream.Position = posEnd;

            #endregion

            // Runs once every chunk that refers to the temporary Frame scenarios has been written.
            // Without it, each save would leave another "Automatic" scenario in the project,
            // because AutoCreateScenario adds one per Frame object on every save.
            ClearScenario(avsProject);


            // Written as a 4-byte int after the last chunk, outside any chunk size.
            bw.Write(777);  // AVS_END_OF_FILE 

            projInfo.ProcessLoadOrSave = 1;
        }

        /// <summary>
        /// При записи проекта выполняет автосозданание Calmeno сценариев для активных обьектов перехода
        /// </summary>
        /// <param name="avsProject">Обьект проекта</param>
        /// <param name="activeObject">Текущий активный обьект</param>
        private static void AutoCreateScenario(AvsProject avsProject, ActiveObject activeObject)
        {
            // Only Frame objects get a scenario, and a new one is created on every
            // save. It starts in the start scenario's first file at the object's ToFrameNumber,
            // and ClearScenario finds it again by its "Automatic" description.
            if (activeObject.Type == ActiveObjectLinkType.Frame)
            {
                Scenario tempScenario = new Scenario();
                tempScenario.Name = activeObject.Title + " Scenario";
                tempScenario.Description = "Automatic";
                tempScenario.FirstFile = avsProject.StartScenario.FirstFile;
                tempScenario.FirstFrame = activeObject.ToFrameNumber;
                avsProject.Scenarios.Add(tempScenario);
                activeObject.Scenario = tempScenario;
                // The start scenario's commands, sorted by ExecuteFrame, are the source that
                // UpdateCommands follows from the new scenario's FirstFrame.
                var list = SortCommandScenario(avsProject.StartScenario);
                UpdateCommands(tempScenario, list);
            }
        }

        /// <summary>
        /// Чистит сценарий, для автоматически созданных не актуальных сценариев
        /// </summary>
        /// <param name="avsProject">Текущий проект</param>
        private static void ClearScenario(AvsProject avsProject)
        {
            foreach (ActiveObject activeObject in avsProject.ActiveObjects)
            {
                // Any object linked to a scenario described "Automatic" loses the link, whatever
                // its type, and that scenario leaves the project's list.
                if (activeObject.Scenario != null && activeObject.Scenario.Description == "Automatic")
                {
                    avsProject.Scenarios.Remove(activeObject.Scenario);
                    activeObject.Scenario = null;
                }
            }
        }

        /// <summary>
        /// Сортирует команды сценария по номеру опорного кадра
        /// </summary>
        /// <param name="scenario">Сценарий</param>
        /// <returns>Отсортированный список</returns>
        private static List<ScenarioCommand> SortCommandScenario(Scenario scenario)
        {
            // OrderBy is a stable sort, so commands on the same frame keep their stored order.
            return scenario.Commands.OrderBy(cmd => cmd.ExecuteFrame).ToList();
        }

        /// <summary>
        /// Rebuilds an automatic scenario's commands from the chain of start-scenario commands
        /// reached from its FirstFrame. A scenario with any other description is left untouched.
        /// </summary>
        private static void UpdateCommands(Scenario updateAutomaticScenario, List<ScenarioCommand> sortedCommands)
        {
            if (updateAutomaticScenario.Description == "Automatic")
            {
                uint currentFrame = updateAutomaticScenario.FirstFrame;

                // chain holds the start scenario's own command objects. They are only read and
                // copied below.
                List<ScenarioCommand> chain = new List<ScenarioCommand>();

                while (GetNextFrameCommands(ref currentFrame, sortedCommands, chain)) ;

                // The old commands are dropped before refilling, so the result reflects only the
                // current chain.
                updateAutomaticScenario.Commands.Clear();

                // Each command is copied into a new object owned by the automatic scenario,
                // keeping its frame, video file and type-specific targets. Types not listed in the
                // switch are left out.
                for (int i = 0; i < chain.Count; i++)
                {
                    switch (chain[i].Type)
                    {
                        case ScenarioCommandType.PlayFile:
                            PlayFileCommand cmd0 = new PlayFileCommand(updateAutomaticScenario);
                            cmd0.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd0.VideoFile = chain[i].VideoFile;
                            cmd0.ToFrame = ((PlayFileCommand)chain[i]).ToFrame;
                            cmd0.ToFile = ((PlayFileCommand)chain[i]).ToFile;
                            updateAutomaticScenario.Commands.Add(cmd0);
                            break;
                        case ScenarioCommandType.Pause:
                            PauseCommand cmd1 = new PauseCommand(updateAutomaticScenario);
                            cmd1.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd1.VideoFile = chain[i].VideoFile;
                            cmd1.Delay = ((PauseCommand)chain[i]).Delay;
                            updateAutomaticScenario.Commands.Add(cmd1);
                            break;
                        case ScenarioCommandType.ExecScenario:
                            ExecuteScenarioCommand cmd2 = new ExecuteScenarioCommand(updateAutomaticScenario);
                            cmd2.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd2.VideoFile = chain[i].VideoFile;
                            cmd2.ToScenario = ((ExecuteScenarioCommand)chain[i]).ToScenario;
                            updateAutomaticScenario.Commands.Add(cmd2);
                            break;
                        case ScenarioCommandType.PlaySpeed:
                            PlaySpeedCommand cmd4 = new PlaySpeedCommand(updateAutomaticScenario);
                            cmd4.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd4.VideoFile = chain[i].VideoFile;
                            cmd4.ToSpeed = ((PlaySpeedCommand)chain[i]).ToSpeed;
                            updateAutomaticScenario.Commands.Add(cmd4);
                            break;
                        case ScenarioCommandType.SoundOff:
                            SoundOffCommand cmd5 = new SoundOffCommand(updateAutomaticScenario);
                            cmd5.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd5.VideoFile = chain[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(cmd5);
                            break;
                        case ScenarioCommandType.SoundOn:
                            SoundOnCommand cmd6 = new SoundOnCommand(updateAutomaticScenario);
                            cmd6.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd6.VideoFile = chain[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(cmd6);
                            break;
                        case ScenarioCommandType.PlayStop:
                            PlayStopCommand cmd7 = new PlayStopCommand(updateAutomaticScenario);
                            cmd7.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd7.VideoFile = chain[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(cmd7);
                            break;
                        case ScenarioCommandType.GoFromPoint:
                            GoFromPoinCommand cmd8 = new GoFromPoinCommand(updateAutomaticScenario);
                            cmd8.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd8.VideoFile = chain[i].VideoFile;
                            updateAutomaticScenario.Commands.Add(cmd8);
                            break;
                        case ScenarioCommandType.PlayCycle:
                            PlayCycleCommand cmd9 = new PlayCycleCommand(updateAutomaticScenario);
                            cmd9.ExecuteFrame = chain[i].ExecuteFrame;
                            cmd9.VideoFile = chain[i].VideoFile; 
                            cmd9.ToFrame = ((PlayCycleCommand)chain[i]).ToFrame;
                            cmd9.ToFile = ((PlayCycleCommand)chain[i]).ToFile;
                            updateAutomaticScenario.Commands.Add(cmd9);
                            break;
                    }
                }

                chain = null;
            }
        }

        private static void UpdateOption(ref ActiveObjectLinkOptions options, ActiveObjectLinkOptions flag, bool value)
        {
            // The enum is a value type, so the result is assigned back through ref.
            options = value ? options.SetFlag(flag) : options.ClearFlag(flag);
        }

        /// <summary>
        /// Adds the first command after currentFrame to chain and moves currentFrame on: to
        /// ToFrame for PlayFile and PlayCycle, otherwise to the command's own frame. Returns false
        /// when no command lies further on, or when the next one's frame is already in chain. The
        /// frame check is what stops jump loops. For example, with FirstFrame 100 and commands at
        /// 50, 150 (PlayFile to 40) and 300, it takes 150 (current becomes 40), then 50 (current
        /// becomes 50), then stops because 150 is already buffered, giving [150, 50].
        /// </summary>
        private static bool GetNextFrameCommands(ref uint currentFrame, List<ScenarioCommand> sortedCommands, List<ScenarioCommand> chain)
        {
            // sortedCommands is in ExecuteFrame order, so the first match is the nearest command
            // after currentFrame.
            for (int i = 0; i < sortedCommands.Count; i++)
            {
                ScenarioCommand currentCommand = sortedCommands[i];

                // Strict greater-than stops a non-jump command from being taken again, since
                // currentFrame becomes its own frame. A second command on that same frame is never
                // reached either: the first one at that frame always comes up first and ends the
                // chain.
                if (currentCommand.ExecuteFrame > currentFrame)
                {
                    // Frames are compared without regard to video file. Commands in different
                    // files that share a frame number count as a repeat and end the chain.
                    for (int j = 0; j < chain.Count; j++)
                    {
                        if (chain[j].ExecuteFrame == currentCommand.ExecuteFrame)
                        {
                            return false;
                        }
                    }

                    switch (currentCommand.Type)
                    {
                        case ScenarioCommandType.PlayFile:
                            currentFrame = ((PlayFileCommand)currentCommand).ToFrame;
                            chain.Add(currentCommand);
                            return true;

                        case ScenarioCommandType.PlayCycle:
                            currentFrame = ((PlayCycleCommand)currentCommand).ToFrame;
                            chain.Add(currentCommand);
                            return true;

                        default:
                            currentFrame = currentCommand.ExecuteFrame;
                            chain.Add(currentCommand);
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Приведение строки в массив байт
        /// </summary>
        /// <param name="str">Строка</param>
        /// <returns>Массив байт</returns>
        private static byte[] ToBytes(string str)
        {
            // Null and empty both map to an empty array, whereas GetBytes would throw
            // ArgumentNullException on null. UTF-8 GetBytes adds no byte order mark.
            if (String.IsNullOrEmpty(str))
            {
                return Encoding.GetEncoding("utf-8").GetBytes("");
            }
            else
            {
                return Encoding.GetEncoding("utf-8").GetBytes(str);
            }
        }
    }
}
