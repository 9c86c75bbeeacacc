using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml;
using System.IO;
using Calmeno.Api;
using static Calmeno.Api.ApiHelper;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Markup;

namespace Calmeno.IO
{
    public class XmlWriterFormat402
    {
        public static void Writer(Stream stream, AvsProject avsProject)
        {
            Writer(stream, avsProject, new ProjectInfo());
        }

        public static void Writer(Stream stream, AvsProject avsProject, ProjectInfo projInfo)
        {
            // A null projInfo makes the method return without writing anything to the stream.
            if (projInfo == null)
                return;

            // ProcessLoadOrSave runs from 0 to 1 in fixed steps: 0.05 after objects, 0.15 after
            // scenarios, 0.2 and 0.6 inside each video, and 1 once the writer is disposed.
            projInfo.ProcessLoadOrSave = 0f;

            // Code page 1251 is the encoding declared for the whole file; characters it cannot
            // represent are not kept as they are.
            using (var xmlStream = new XmlTextWriter(stream, Encoding.GetEncoding(1251)))
            {
                xmlStream.WriteStartElement("AvsProject");
                xmlStream.WriteAttributeString("Version", "402");
                // DateTime.ToString uses the current culture, so the format of DateCreation
                // depends on the machine that saves.
                xmlStream.WriteAttributeString("DateCreation", DateTime.Now.ToString());

                
                xmlStream.WriteStartElement("Header");
                WriteElement(xmlStream, "Author", "Calmeno");
                WriteElement(xmlStream, "Description", "");
                // StartScenario must not be null, or the save throws before any object is written.
                WriteElement(xmlStream, "StartScenarioId", avsProject.StartScenario.ID);
                WriteElement(xmlStream, "WebProjectId", avsProject.WebProjectId);
                
                xmlStream.WriteEndElement(); //Header
                
                xmlStream.WriteStartElement("ActiveObjects");
                xmlStream.WriteAttributeString("Count", avsProject.ActiveObjects.Count.ToString());
                
                foreach (ActiveObject activeObject in avsProject.ActiveObjects)
                {
                    xmlStream.WriteStartElement("ActiveObject");

                    WriteAttribute(xmlStream, "Id", activeObject.ID);
                    xmlStream.WriteAttributeString("Name", activeObject.Title);
                    xmlStream.WriteAttributeString("Description", activeObject.Description);
                    WriteElement(xmlStream, "ObjectType", (ushort) activeObject.Type);

                    //Popup
                    if (activeObject.PopupBehaviour != EnableBehaviour.None)
                    {
                        xmlStream.WriteStartElement("Popup");

                        xmlStream.WriteAttributeString("Type",((ushort) activeObject.PopupType).ToString());
                        WriteElement(xmlStream, "СloseButton", activeObject.PopupСloseButton);
                        WriteElement(xmlStream, "Behaviour", ((ushort) activeObject.PopupBehaviour).ToString());
                        WriteElement(xmlStream, "Content", activeObject.PopupContent);
                        WritePosition(xmlStream, "Position", activeObject.PopupLeftTopX, activeObject.PopupLeftTopY);

                        xmlStream.WriteStartElement("Sizes");
                        xmlStream.WriteAttributeString("Type", ((ushort)activeObject.PopupSizeType).ToString());
                        WriteAttribute(xmlStream, "Width", activeObject.PopupWidth);
                        WriteAttribute(xmlStream, "Height", activeObject.PopupHeight);
                        xmlStream.WriteEndElement();

                        WritePosition(xmlStream, "Anchor", activeObject.PopupAnchorX, activeObject.PopupAnchorY);
                        WriteElement(xmlStream, "Color", activeObject.PopupColor.ToString());

                        xmlStream.WriteEndElement(); // Popup
                    }

                    //Sidebar
                    if (activeObject.SidebarBehaviour != EnableBehaviour.None)
                    {
                        xmlStream.WriteStartElement("Sidebar");

                        WriteElement(xmlStream, "Behaviour", ((ushort)activeObject.SidebarBehaviour).ToString());
                        WriteElement(xmlStream, "Content", activeObject.SidebarContent);
                        WriteElement(xmlStream, "Location", activeObject.SidebarLocation);
                        xmlStream.WriteStartElement("Size");
                        xmlStream.WriteAttributeString("Type", ((ushort)activeObject.SidebarSizeType).ToString());
                        xmlStream.WriteValue(activeObject.SidebarSize);
                        xmlStream.WriteEndElement();
                        WriteElement(xmlStream, "Transparency", activeObject.SidebarTransparency);
                        WriteElement(xmlStream, "СloseButton", activeObject.SidebarСloseButton);
                        WriteElement(xmlStream, "Splitter", activeObject.SidebarSplitter);
                        WriteElement(xmlStream, "Color", activeObject.SidebarColor.ToString());

                        xmlStream.WriteEndElement(); // Sidebar
                    }

                    // Picture
                    if (activeObject.PictureBehaviour != EnableBehaviour.None)
                    {
                        xmlStream.WriteStartElement("Picture");

                        WriteElement(xmlStream, "Behaviour", ((ushort)activeObject.PictureBehaviour).ToString());
                        WriteElement(xmlStream, "Url", activeObject.PictureContent);

                        xmlStream.WriteStartElement("Sizes");
                        WriteAttribute(xmlStream, "Width", activeObject.PictureWidth);
                        WriteAttribute(xmlStream, "Height", activeObject.PictureHeight);
                        xmlStream.WriteEndElement();

                        xmlStream.WriteStartElement("Position");
                        WriteAttribute(xmlStream, "X", activeObject.PicturePosX);
                        WriteAttribute(xmlStream, "Y", activeObject.PicturePosY);
                        xmlStream.WriteEndElement();

                        WriteElement(xmlStream, "MousePicture", activeObject.MousePicture);
                        WritePosition(xmlStream, "MousePictureHotShot", activeObject.MousePictureHotShotX, activeObject.MousePictureHotShotY);

                        xmlStream.WriteEndElement(); //Picture
                    }

                    WriteElement(xmlStream, "PauseMouseBehaviour", ((ushort) activeObject.PauseMouseBehaviour).ToString());
                    WriteElement(xmlStream, "LinkValue", GetLinkValue(activeObject));
                    WriteElement(xmlStream, "IsEternal", activeObject.IsEternal);
                    WriteElement(xmlStream, "LinkInPopup", activeObject.LinkInPopup);
                    WriteElement(xmlStream, "LinkInSidebar", activeObject.LinkInSidebar);

                    xmlStream.WriteEndElement(); //ActiveObject
                }

                xmlStream.WriteEndElement(); // ActiveObjects

                projInfo.ProcessLoadOrSave = 0.05f;

                //Сценарии
                xmlStream.WriteStartElement("Scenarios");

                // Scenarios are copied into a ScenarioList first, and both the Count attribute and
                // the loop read the copy, so they always agree.
                var tempScenarios = new ScenarioList();

                foreach (Scenario scenario in avsProject.Scenarios)
                {
                    tempScenarios.Add(scenario);
                }

                WriteAttribute(xmlStream, "Count", tempScenarios.Count);
    
                foreach (Scenario scenario in tempScenarios)
                {
                    xmlStream.WriteStartElement("Scenario");

                    WriteAttribute(xmlStream, "Id", scenario.ID);
                    xmlStream.WriteAttributeString("Name", scenario.Name);
                    xmlStream.WriteAttributeString("Description", scenario.Description);

                    // Zero is written when the scenario has no first file, so a FirstFileId of 0
                    // means none.
                    uint firstFileId = 0;

                    if (scenario.FirstFile != null)
                        firstFileId = scenario.FirstFile.ID;

                    WriteElement(xmlStream, "FirstFileId", firstFileId);
                    WriteElement(xmlStream, "FirstFrame", scenario.FirstFrame);


                    List<ScenarioCommand> sortScenario;
                    // Only the start scenario has its commands reordered by SortCommandScenario;
                    // every other scenario keeps the order of its command list.
                    if(scenario == avsProject.StartScenario)
                        sortScenario = AutoCreateScenarioCommand.SortCommandScenario(scenario);
                    else
                        sortScenario = scenario.Commands.ToList(); // порядок команд как в структуре

                    xmlStream.WriteStartElement("ScenarioCommands");
                    xmlStream.WriteAttributeString("Count", sortScenario.Count.ToString());

                    foreach (var command in sortScenario)
                    {
                        xmlStream.WriteStartElement("Command");
                        xmlStream.WriteAttributeString("Type", ((ushort)command.Type).ToString());
                        xmlStream.WriteAttributeString("Name", command.Name);
                        // Every command is expected to have a VideoFile; a null one throws here
                        // and stops the save partway through.
                        WriteElement(xmlStream, "VideoFileId", command.VideoFile.ID);
                        WriteElement(xmlStream, "StartFrame", command.ExecuteFrame);

                        if (command.Type == ScenarioCommandType.PlayFile)
                        {
                            WriteElement(xmlStream, "ToVideoFileId", ((PlayFileCommand)command).ToFile.ID);
                            WriteElement(xmlStream, "EndFrame", ((PlayFileCommand)command).ToFrame);
                        }
                        if (command.Type == ScenarioCommandType.PlayCycle)
                        {
                            WriteElement(xmlStream, "ToVideoFileId", ((PlayCycleCommand)command).ToFile.ID);
                            WriteElement(xmlStream, "EndFrame", ((PlayCycleCommand)command).ToFrame);
                        }
                        if (command.Type == ScenarioCommandType.PlaySpeed)
                        {
                            WriteElement(xmlStream, "ToSpeed", ((PlaySpeedCommand)command).ToSpeed);
                        }
                        if (command.Type == ScenarioCommandType.Pause)
                        {
                            WriteElement(xmlStream, "Delay", ((PauseCommand)command).Delay);
                        }
                        // Only these five command types write extra elements; any other type is
                        // saved with just VideoFileId and StartFrame.
                        if (command.Type == ScenarioCommandType.ExecScenario)
                        {
                            WriteElement(xmlStream, "ToScenarioId", ((ExecuteScenarioCommand)command).ToScenario.ID);
                        }

                        xmlStream.WriteEndElement(); // Command
                    }
                    xmlStream.WriteEndElement(); // ScenarioCommands

                    xmlStream.WriteEndElement(); // Scenario
                }

                xmlStream.WriteEndElement(); // Scenarios

                projInfo.ProcessLoadOrSave = 0.15f;

                //Видео
                xmlStream.WriteStartElement("Video");
                // Count holds every video in the project, but files with a null Uri are skipped
                // below, so Count can be larger than the number of VideoFile elements.
                xmlStream.WriteAttributeString("Count", avsProject.Videos.Count.ToString());
                foreach (VideoFile file in avsProject.Videos)
                {
                    if (file.Uri == null)
                        continue;

                    xmlStream.WriteStartElement("VideoFile");
                    xmlStream.WriteAttributeString("Id", file.ID.ToString());

                    // The Uri element is left out when the formatted string is empty, so a reader
                    // cannot expect it on every VideoFile.
                    string uri = UriResolver.GetFormattedUri(file.Uri).OriginalString;
                    if (!string.IsNullOrEmpty(uri))
                        WriteElement(xmlStream, "Uri", uri);

                    WriteElement(xmlStream, "DurationFrames", (uint)file.DurationFrames);
                    // Duration must have a value, otherwise reading Value throws; the tick count
                    // is cut to uint, so values above uint.MaxValue lose their high bits.
                    WriteElement(xmlStream, "DurationTimes", (uint)file.Duration.Value.Ticks);
                    WriteElement(xmlStream, "FrameRate", file.FrameRate);

                    xmlStream.WriteStartElement("Size");
                    WriteAttribute(xmlStream, "Width", file.VideoWidth);
                    WriteAttribute(xmlStream, "Height", file.VideoHeight);
                    xmlStream.WriteEndElement();

                    WritePosition(xmlStream, "GridSize", file.GridSizeX, file.GridSizeY);
                    WriteElement(xmlStream, "CellSize", file.CellSize);

                    // Frames are cleared of removed objects first and only then coded, so coding
                    // never sees entries for objects that were deleted.
                    FrameList frames = ClearRemovedObjects.ClearFrames(file.Frames, file.DurationFrames);
                    
                    // Progress is set to the same fixed values for every video file, so with
                    // several files it moves back and forth between 0.2 and 0.6 instead of
                    // growing.
                    projInfo.ProcessLoadOrSave = 0.2f;

                    FrameList codingFrames = CodingMarkupFrames.Coding(frames);

                    projInfo.ProcessLoadOrSave = 0.6f;

                    xmlStream.WriteStartElement("Frames");
                    WriteAttribute(xmlStream, "Count", codingFrames.Count);
                    foreach (Frame frame in codingFrames)
                    {
                        xmlStream.WriteStartElement("Frame");

                        WriteAttribute(xmlStream, "Start", frame.StartVideoFrame);
                        WriteAttribute(xmlStream, "Count", frame.CountVideoFrames);

                        // Marker ids can be negative; the absolute value is matched against the
                        // object id cut to short, so markers whose object is no longer in the
                        // project are dropped and the sign of kept ones is written unchanged.
                        var markers = frame.ObjectMapList.Markers.Join(avsProject.ActiveObjects,
                            marker => Math.Abs(marker.IdActiveObject),
                            activeObject => (short)activeObject.ID,
                            (marker, activeObject) => marker
                        );

                        xmlStream.WriteStartElement("Markers");
                        // Count() runs the join a second time; the sequence is enumerated once for
                        // the count and once for the loop.
                        WriteAttribute(xmlStream, "Count", markers.Count());

                        foreach (var marker in markers)
                        {
                            xmlStream.WriteStartElement("Marker");
                            WriteAttribute(xmlStream, "ObjId", marker.IdActiveObject);
                            WritePosition(xmlStream, "Position", marker.X, marker.Y);
                            xmlStream.WriteEndElement(); // Marker
                        }
                        xmlStream.WriteEndElement(); // Markers

                        // Only maps whose key matches an existing active object are written; the
                        // Count below is taken from this filtered sequence, not from the frame's
                        // full map list.
                        var maps = frame.ObjectMapList.Join(
                            avsProject.ActiveObjects,
                            map => map.Key,
                            activeObject => activeObject.ID,
                            (map, activeObject) => map.Value
                        );

                        xmlStream.WriteStartElement("Maps");
                        WriteAttribute(xmlStream, "Count", maps.Count());

                        foreach (ObjectMap map in maps)
                        {
                            xmlStream.WriteStartElement("Map");

                            WriteAttribute(xmlStream, "ObjId", map.ObjectId);
                            WritePosition(xmlStream, "Start", map.StartX, map.StartY);
                            WritePosition(xmlStream, "Min", map.MinX, map.MinY);
                            WritePosition(xmlStream, "Max", map.MaxX, map.MaxY);

                            xmlStream.WriteStartElement("Markup");
                            WriteAttribute(xmlStream, "Count", map.Map.Count);

                            foreach (MarkupBlock markup in map.Map)
                            {
                                xmlStream.WriteStartElement("MarkupBlock");

                                WriteAttribute(xmlStream, "Start", markup.Start);
                                // A Start of 65534 marks a block whose End is not written, so the
                                // reader must treat a MarkupBlock without an End attribute as this
                                // case.
                                if(markup.Start != MarkupBlock.EmptyBlock)
                                    WriteAttribute(xmlStream, "End", markup.End);

                                xmlStream.WriteEndElement(); // MarkupBlock
                            }

                            xmlStream.WriteEndElement(); // Markup
                            xmlStream.WriteEndElement(); // Map
                        }

                        xmlStream.WriteEndElement(); // Maps

                        xmlStream.WriteEndElement(); // Frame

                    }

                    xmlStream.WriteEndElement(); // Frames
                    xmlStream.WriteEndElement(); // VideoFile

                }

                xmlStream.WriteEndElement();
            }

            // This is set after the using block, so 1 is reported only once the writer has been
            // flushed and closed.
            projInfo.ProcessLoadOrSave = 1f;
        }

        #region Support

        /// <summary>
        /// x and y are written as X and Y attributes of a single element named by name.
        /// </summary>
        private static void WritePosition(XmlWriter wr, string name, ValueType x, ValueType y)
        {
            wr.WriteStartElement(name);
            WriteAttribute(wr, "X", x);
            WriteAttribute(wr, "Y", y);
            wr.WriteEndElement();
        }

        /// <summary>
        /// The value is boxed as ValueType, and WriteValue turns it into text in XML form, not with
        /// the current culture.
        /// </summary>
        private static void WriteElement(XmlWriter wr, string name, ValueType val)
        {
            wr.WriteStartElement(name);
            wr.WriteValue(val);
            wr.WriteEndElement();
        }

        private static void WriteElement(XmlWriter wr, string name, string val)
        {
            wr.WriteStartElement(name);
            wr.WriteValue(val);
            wr.WriteEndElement();
        }

        private static void WriteAttribute(XmlWriter wr, string name, ValueType val)
        {
            wr.WriteStartAttribute(name);
            wr.WriteValue(val);
            wr.WriteEndAttribute();
        }

        /// <summary>
        /// Returns the link target as text: the URL for Web or Avs, the scenario id for
        /// Scenario, the frame number for Frame, and an empty string for every other type.
        /// </summary>
        private static string GetLinkValue(ActiveObject activeObject)
        {
            string result = string.Empty;
            switch (activeObject.Type)
            {
                case ActiveObjectLinkType.Empty:
                    result = "";
                    break;
                case ActiveObjectLinkType.Web:
                case ActiveObjectLinkType.Avs:
                    result = activeObject.URL;
                    break;
                case ActiveObjectLinkType.Scenario:
                    // A Scenario link needs its Scenario set; a null one throws here.
                    result = activeObject.Scenario.ID.ToString();
                    break;
                case ActiveObjectLinkType.Streaming:
                    result = "";
                    break;
                case ActiveObjectLinkType.Frame:
                    result = activeObject.ToFrameNumber.ToString();
                    break;
                default:
                    result = "";
                    break;
            }

            return result;
    }

        #endregion

    }
}
