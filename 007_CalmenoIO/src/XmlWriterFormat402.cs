/*
 * Serializes a project into an XML document with root element AvsProject and Version attribute
 * 402, encoded with code page 1251. The document holds a header, then all active objects, then
 * scenarios with their commands, then video files with frames, markers and markup maps. The public
 * Writer overloads do all the traversal, and the private helpers each emit one element or
 * attribute through XmlWriter.WriteValue. Before frames are written they pass through
 * ClearRemovedObjects and CodingMarkupFrames, and markers and maps are kept only when their object
 * id matches an object in the project. Progress is published by assigning fixed fractions to
 * ProjectInfo.ProcessLoadOrSave at set points in the walk.
 */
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
        /// <summary>
        /// Convenience overload that passes a fresh ProjectInfo, so progress updates land on an
        /// object the caller never sees.
        /// </summary>
        public static void Writer(Stream stream, AvsProject avsProject)
        {
            Writer(stream, avsProject, new ProjectInfo());
        }

        public static void Writer(Stream stream, AvsProject avsProject, ProjectInfo projInfo)
        {
            // With a null projInfo the method returns before anything is written, so the stream
            // gets not even the root element.
            if (projInfo == null)
                return;

            // Progress is reset to zero before writing, and then raised to 0.05, 0.15, 0.2, 0.6
            // and finally 1 as sections finish; 0.2 and 0.6 are set again for every video file.
            projInfo.ProcessLoadOrSave = 0f;

            // No WriteStartDocument call is made, so no XML declaration is emitted. Disposing an
            // XmlTextWriter closes its underlying stream, so the caller's stream is closed when
            // this block ends.
            using (var xmlWriter = new XmlTextWriter(stream, Encoding.GetEncoding(1251)))
            {
                xmlWriter.WriteStartElement("AvsProject");
                xmlWriter.WriteAttributeString("Version", "402");
                // DateTime.ToString() without a format uses the current culture, so the text of
                // this attribute depends on the machine's regional settings.
                xmlWriter.WriteAttributeString("DateCreation", DateTime.Now.ToString());

                
                xmlWriter.WriteStartElement("Header");
                WriteElement(xmlWriter, "Author", "Calmeno");
                WriteElement(xmlWriter, "Description", "");
                // This id points to one of the Scenario elements written later under Scenarios.
                WriteElement(xmlWriter, "StartScenarioId", avsProject.StartScenario.ID);
                WriteElement(xmlWriter, "WebProjectId", avsProject.WebProjectId);
                
                xmlWriter.WriteEndElement(); //Header
                
                xmlWriter.WriteStartElement("ActiveObjects");
                // XmlWriter requires attributes to be written before any child content, which is
                // why Count is emitted right after the start tag and before the loop.
                xmlWriter.WriteAttributeString("Count", avsProject.ActiveObjects.Count.ToString());
                
                foreach (ActiveObject activeObject in avsProject.ActiveObjects)
                {
                    xmlWriter.WriteStartElement("ActiveObject");

                    WriteAttribute(xmlWriter, "Id", activeObject.ID);
                    xmlWriter.WriteAttributeString("Name", activeObject.Title);
                    xmlWriter.WriteAttributeString("Description", activeObject.Description);
                    // Enum values are cast to ushort throughout, so the file stores numeric codes
                    // rather than enum names.
                    WriteElement(xmlWriter, "ObjectType", (ushort) activeObject.Type);

                    //Popup
                    if (activeObject.PopupBehaviour != EnableBehaviour.None)
                    {
                        // The whole Popup element is left out when PopupBehaviour is None, so no
                        // other popup setting of such an object is stored.
                        xmlWriter.WriteStartElement("Popup");

                        xmlWriter.WriteAttributeString("Type",((ushort) activeObject.PopupType).ToString());
                        WriteElement(xmlWriter, "СloseButton", activeObject.PopupСloseButton);
                        WriteElement(xmlWriter, "Behaviour", ((ushort) activeObject.PopupBehaviour).ToString());
                        WriteElement(xmlWriter, "Content", activeObject.PopupContent);
                        // WritePosition writes an element with X and Y attributes, here the
                        // popup's left-top corner.
                        WritePosition(xmlWriter, "Position", activeObject.PopupLeftTopX, activeObject.PopupLeftTopY);

                        xmlWriter.WriteStartElement("Sizes");
                        xmlWriter.WriteAttributeString("Type", ((ushort)activeObject.PopupSizeType).ToString());
                        WriteAttribute(xmlWriter, "Width", activeObject.PopupWidth);
                        WriteAttribute(xmlWriter, "Height", activeObject.PopupHeight);
                        xmlWriter.WriteEndElement();

                        WritePosition(xmlWriter, "Anchor", activeObject.PopupAnchorX, activeObject.PopupAnchorY);
                        WriteElement(xmlWriter, "Color", activeObject.PopupColor.ToString());

                        xmlWriter.WriteEndElement(); // Popup
                    }

                    //Sidebar
                    if (activeObject.SidebarBehaviour != EnableBehaviour.None)
                    {
                        // Like Popup, the Sidebar element exists only when SidebarBehaviour is not
                        // None.
                        xmlWriter.WriteStartElement("Sidebar");

                        WriteElement(xmlWriter, "Behaviour", ((ushort)activeObject.SidebarBehaviour).ToString());
                        WriteElement(xmlWriter, "Content", activeObject.SidebarContent);
                        WriteElement(xmlWriter, "Location", activeObject.SidebarLocation);
                        xmlWriter.WriteStartElement("Size");
                        xmlWriter.WriteAttributeString("Type", ((ushort)activeObject.SidebarSizeType).ToString());
                        // The sidebar size is written as element text, and its size type goes in
                        // the Type attribute of the same element.
                        xmlWriter.WriteValue(activeObject.SidebarSize);
                        xmlWriter.WriteEndElement();
                        WriteElement(xmlWriter, "Transparency", activeObject.SidebarTransparency);
                        WriteElement(xmlWriter, "СloseButton", activeObject.SidebarСloseButton);
                        WriteElement(xmlWriter, "Splitter", activeObject.SidebarSplitter);
                        WriteElement(xmlWriter, "Color", activeObject.SidebarColor.ToString());

                        xmlWriter.WriteEndElement(); // Sidebar
                    }

                    // Picture
                    if (activeObject.PictureBehaviour != EnableBehaviour.None)
                    {
                        // The Picture element is written only when PictureBehaviour is not None.
                        xmlWriter.WriteStartElement("Picture");

                        WriteElement(xmlWriter, "Behaviour", ((ushort)activeObject.PictureBehaviour).ToString());
                        WriteElement(xmlWriter, "Url", activeObject.PictureContent);

                        xmlWriter.WriteStartElement("Sizes");
                        WriteAttribute(xmlWriter, "Width", activeObject.PictureWidth);
                        WriteAttribute(xmlWriter, "Height", activeObject.PictureHeight);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteStartElement("Position");
                        WriteAttribute(xmlWriter, "X", activeObject.PicturePosX);
                        WriteAttribute(xmlWriter, "Y", activeObject.PicturePosY);
                        xmlWriter.WriteEndElement();

                        WriteElement(xmlWriter, "MousePicture", activeObject.MousePicture);
                        WritePosition(xmlWriter, "MousePictureHotShot", activeObject.MousePictureHotShotX, activeObject.MousePictureHotShotY);

                        xmlWriter.WriteEndElement(); //Picture
                    }

                    WriteElement(xmlWriter, "PauseMouseBehaviour", ((ushort) activeObject.PauseMouseBehaviour).ToString());
                    // The link text depends on the object's link type; see GetLinkValue for how
                    // each type maps to a value.
                    WriteElement(xmlWriter, "LinkValue", GetLinkValue(activeObject));
                    WriteElement(xmlWriter, "IsEternal", activeObject.IsEternal);
                    WriteElement(xmlWriter, "LinkInPopup", activeObject.LinkInPopup);
                    WriteElement(xmlWriter, "LinkInSidebar", activeObject.LinkInSidebar);

                    xmlWriter.WriteEndElement(); //ActiveObject
                }

                xmlWriter.WriteEndElement(); // ActiveObjects

                projInfo.ProcessLoadOrSave = 0.05f;

                //Сценарии
                xmlWriter.WriteStartElement("Scenarios");

                // Scenarios are copied into a ScenarioList first, and both the Count attribute and
                // the loop below use that copy, so the count equals the number of Scenario
                // elements written.
                var tempScenarios = new ScenarioList();

                foreach (Scenario scenario in avsProject.Scenarios)
                {
                    tempScenarios.Add(scenario);
                }

                WriteAttribute(xmlWriter, "Count", tempScenarios.Count);
    
                foreach (Scenario scenario in tempScenarios)
                {
                    xmlWriter.WriteStartElement("Scenario");

                    WriteAttribute(xmlWriter, "Id", scenario.ID);
                    xmlWriter.WriteAttributeString("Name", scenario.Name);
                    xmlWriter.WriteAttributeString("Description", scenario.Description);

                    // Zero is written as FirstFileId when the scenario has no first file.
                    uint firstFileId = 0;

                    if (scenario.FirstFile != null)
                        firstFileId = scenario.FirstFile.ID;

                    WriteElement(xmlWriter, "FirstFileId", firstFileId);
                    WriteElement(xmlWriter, "FirstFrame", scenario.FirstFrame);


                    List<ScenarioCommand> commands;
                    // Only the start scenario has its commands reordered by
                    // AutoCreateScenarioCommand.SortCommandScenario; every other scenario keeps
                    // the order of its Commands collection.
                    if(scenario == avsProject.StartScenario)
                        commands = AutoCreateScenarioCommand.SortCommandScenario(scenario);
                    else
                        commands = scenario.Commands.ToList(); // порядок команд как в структуре

                    xmlWriter.WriteStartElement("ScenarioCommands");
                    // The count comes from the list actually iterated, so it matches the number of
                    // Command elements.
                    xmlWriter.WriteAttributeString("Count", commands.Count.ToString());

                    foreach (var command in commands)
                    {
                        xmlWriter.WriteStartElement("Command");
                        xmlWriter.WriteAttributeString("Type", ((ushort)command.Type).ToString());
                        xmlWriter.WriteAttributeString("Name", command.Name);
                        // Every command writes its source video id and start frame; the checks
                        // below add fields specific to each command type.
                        WriteElement(xmlWriter, "VideoFileId", command.VideoFile.ID);
                        WriteElement(xmlWriter, "StartFrame", command.ExecuteFrame);

                        // These checks compare against distinct enum values, so at most one block
                        // runs per command; a type not listed here gets only the common fields.
                        // Each cast is guarded by its Type check.
                        if (command.Type == ScenarioCommandType.PlayFile)
                        {
                            WriteElement(xmlWriter, "ToVideoFileId", ((PlayFileCommand)command).ToFile.ID);
                            WriteElement(xmlWriter, "EndFrame", ((PlayFileCommand)command).ToFrame);
                        }
                        if (command.Type == ScenarioCommandType.PlayCycle)
                        {
                            WriteElement(xmlWriter, "ToVideoFileId", ((PlayCycleCommand)command).ToFile.ID);
                            WriteElement(xmlWriter, "EndFrame", ((PlayCycleCommand)command).ToFrame);
                        }
                        if (command.Type == ScenarioCommandType.PlaySpeed)
                        {
                            WriteElement(xmlWriter, "ToSpeed", ((PlaySpeedCommand)command).ToSpeed);
                        }
                        if (command.Type == ScenarioCommandType.Pause)
                        {
                            WriteElement(xmlWriter, "Delay", ((PauseCommand)command).Delay);
                        }
                        if (command.Type == ScenarioCommandType.ExecScenario)
                        {
                            WriteElement(xmlWriter, "ToScenarioId", ((ExecuteScenarioCommand)command).ToScenario.ID);
                        }

                        xmlWriter.WriteEndElement(); // Command
                    }
                    xmlWriter.WriteEndElement(); // ScenarioCommands

                    xmlWriter.WriteEndElement(); // Scenario
                }

                xmlWriter.WriteEndElement(); // Scenarios

                projInfo.ProcessLoadOrSave = 0.15f;

                //Видео
                xmlWriter.WriteStartElement("Video");
                xmlWriter.WriteAttributeString("Count", avsProject.Videos.Count.ToString());
                foreach (VideoFile file in avsProject.Videos)
                {
                    // Video files without a Uri are skipped entirely, with no VideoFile element
                    // written for them.
                    if (file.Uri == null)
                        continue;

                    xmlWriter.WriteStartElement("VideoFile");
                    xmlWriter.WriteAttributeString("Id", file.ID.ToString());

                    // The Uri element is omitted when the formatted URI is empty.
                    string uri = UriResolver.GetFormattedUri(file.Uri).OriginalString;
                    if (!string.IsNullOrEmpty(uri))
                        WriteElement(xmlWriter, "Uri", uri);

                    WriteElement(xmlWriter, "DurationFrames", (uint)file.DurationFrames);
                    WriteElement(xmlWriter, "DurationTimes", (uint)file.Duration.Value.Ticks);
                    WriteElement(xmlWriter, "FrameRate", file.FrameRate);

                    xmlWriter.WriteStartElement("Size");
                    WriteAttribute(xmlWriter, "Width", file.VideoWidth);
                    WriteAttribute(xmlWriter, "Height", file.VideoHeight);
                    xmlWriter.WriteEndElement();

                    // GridSize reuses the X/Y position layout for the grid's two dimensions.
                    WritePosition(xmlWriter, "GridSize", file.GridSizeX, file.GridSizeY);
                    WriteElement(xmlWriter, "CellSize", file.CellSize);

                    // Frames are first passed through ClearFrames together with the file's
                    // duration in frames, and that result is coded by CodingMarkupFrames; only the
                    // coded list is written.
                    FrameList frames = ClearRemovedObjects.ClearFrames(file.Frames, file.DurationFrames);
                    
                    projInfo.ProcessLoadOrSave = 0.2f;

                    FrameList codingFrames = CodingMarkupFrames.Coding(frames);

                    projInfo.ProcessLoadOrSave = 0.6f;

                    xmlWriter.WriteStartElement("Frames");
                    WriteAttribute(xmlWriter, "Count", codingFrames.Count);
                    foreach (Frame frame in codingFrames)
                    {
                        xmlWriter.WriteStartElement("Frame");

                        WriteAttribute(xmlWriter, "Start", frame.StartVideoFrame);
                        WriteAttribute(xmlWriter, "Count", frame.CountVideoFrames);

                        // Markers are matched to active objects by the absolute value of
                        // IdActiveObject against the object ID cast to short. For example, a
                        // marker with IdActiveObject -5 matches an object with ID 5 and is kept,
                        // while a marker whose id matches no object is dropped. The marker's
                        // original signed id is written, not the object's.
                        var markers = frame.ObjectMapList.Markers.Join(avsProject.ActiveObjects,
                            marker => Math.Abs(marker.IdActiveObject),
                            activeObject => (short)activeObject.ID,
                            (marker, activeObject) => marker
                        );

                        xmlWriter.WriteStartElement("Markers");
                        // The join is a deferred query, so Count() runs it once and the foreach
                        // below runs it again; both passes see the same inputs.
                        WriteAttribute(xmlWriter, "Count", markers.Count());

                        foreach (var marker in markers)
                        {
                            xmlWriter.WriteStartElement("Marker");
                            WriteAttribute(xmlWriter, "ObjId", marker.IdActiveObject);
                            WritePosition(xmlWriter, "Position", marker.X, marker.Y);
                            xmlWriter.WriteEndElement(); // Marker
                        }
                        xmlWriter.WriteEndElement(); // Markers

                        // ObjectMapList is enumerated as key/value pairs and joined on the key, so
                        // maps whose key matches no active object ID are left out and only the
                        // ObjectMap values are written.
                        var maps = frame.ObjectMapList.Join(
                            avsProject.ActiveObjects,
                            map => map.Key,
                            activeObject => activeObject.ID,
                            (map, activeObject) => map.Value
                        );

                        xmlWriter.WriteStartElement("Maps");
                        WriteAttribute(xmlWriter, "Count", maps.Count());

                        foreach (ObjectMap map in maps)
                        {
                            xmlWriter.WriteStartElement("Map");

                            // ObjId is read from the map itself, not from the dictionary key that
                            // was used in the join.
                            WriteAttribute(xmlWriter, "ObjId", map.ObjectId);
                            WritePosition(xmlWriter, "Start", map.StartX, map.StartY);
                            WritePosition(xmlWriter, "Min", map.MinX, map.MinY);
                            WritePosition(xmlWriter, "Max", map.MaxX, map.MaxY);

                            xmlWriter.WriteStartElement("Markup");
                            // Markup is the list of blocks in this map; each block becomes one
                            // MarkupBlock element.
                            WriteAttribute(xmlWriter, "Count", map.Map.Count);

                            foreach (MarkupBlock markup in map.Map)
                            {
                                xmlWriter.WriteStartElement("MarkupBlock");

                                WriteAttribute(xmlWriter, "Start", markup.Start);
                                // A block whose Start equals MarkupBlock.EmptyBlock is written
                                // with Start only and no End attribute.
                                if(markup.Start != MarkupBlock.EmptyBlock)
                                    WriteAttribute(xmlWriter, "End", markup.End);

                                xmlWriter.WriteEndElement(); // MarkupBlock
                            }

                            xmlWriter.WriteEndElement(); // Markup
                            xmlWriter.WriteEndElement(); // Map
                        }

                        xmlWriter.WriteEndElement(); // Maps

                        xmlWriter.WriteEndElement(); // Frame

                    }

                    xmlWriter.WriteEndElement(); // Frames
                    xmlWriter.WriteEndElement(); // VideoFile

                }

                // Closes the root AvsProject element; the using block then flushes and disposes
                // the writer.
                xmlWriter.WriteEndElement();
            }

            // Progress reaches 1 only after the writer has been disposed, so a watcher seeing 1
            // knows the output has been flushed.
            projInfo.ProcessLoadOrSave = 1f;
        }

        #region Support

        /// <summary>
        /// Both coordinates are taken as ValueType, so any numeric type can be passed; the values
        /// are boxed and formatted by XmlWriter.WriteValue.
        /// </summary>
        private static void WritePosition(XmlWriter wr, string name, ValueType x, ValueType y)
        {
            wr.WriteStartElement(name);
            WriteAttribute(wr, "X", x);
            WriteAttribute(wr, "Y", y);
            wr.WriteEndElement();
        }

        /// <summary>
        /// WriteValue(object) formats by the runtime type, for example booleans as "true"/"false"
        /// and numbers in XML Schema form, independent of culture.
        /// </summary>
        private static void WriteElement(XmlWriter wr, string name, ValueType val)
        {
            wr.WriteStartElement(name);
            wr.WriteValue(val);
            wr.WriteEndElement();
        }

        /// <summary>
        /// Overload for text; XmlWriter escapes reserved characters in the value.
        /// </summary>
        private static void WriteElement(XmlWriter wr, string name, string val)
        {
            wr.WriteStartElement(name);
            wr.WriteValue(val);
            wr.WriteEndElement();
        }

        /// <summary>
        /// Same formatting as WriteElement, but the value goes into an attribute on the element
        /// currently open, so it must be called before that element gets child content.
        /// </summary>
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
            // Switches on the same Type value that the writer stores as ObjectType, so the link
            // value and its type stay paired in the output.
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
                    // The scenario id is written as text, matching the numeric Id attribute given
                    // to that scenario under Scenarios.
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
