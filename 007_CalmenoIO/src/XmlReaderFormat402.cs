/*
 * Reads a version 402 project from an XML stream into a new AvsProject. Reader loads the whole
 * document and rejects a Version attribute other than 402. It then walks the root's children in
 * document order and hands the Header, ActiveObjects, Scenarios and Video sections to their
 * loaders, each of which appends to the same project. Scenario commands are built through
 * CreateScenarioCommand, and ExecScenario targets are resolved by GetScenario against what has
 * been loaded so far, so the order of sections and scenarios in the file affects those links.
 * Absent elements leave defaults in place and unparsable numbers become 0, while some inputs, such
 * as unconvertible colors or non-absolute URIs, throw and abort the load.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Xml;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Markup;

namespace Calmeno.IO
{
    /// <summary>
    /// Every member is static and all parsed state lives in the AvsProject passed between the
    /// section loaders, so nothing is kept between calls.
    /// </summary>
    public class XmlReaderFormat402
    {
        /// <summary>
        /// Convenience overload: it hands the two-argument Reader a fresh ProjectInfo, so the
        /// ProcessLoadOrSave reset lands on an object the caller never sees.
        /// </summary>
        public static AvsProject Reader(Stream stream)
        {
            return Reader(stream, new ProjectInfo());
        }
        /// <summary>
        /// A non-null projInfo has ProcessLoadOrSave set to 0 before any parsing starts, so it is
        /// reset even when the load later throws.
        /// </summary>
        public static AvsProject Reader(Stream stream, ProjectInfo projInfo)
        {
            if (projInfo != null)
                projInfo.ProcessLoadOrSave = 0;

            var avsProject = new AvsProject();
            // Формат файла
            var xmlDoc = new XmlDocument();
            // With no resolver, the document does not fetch external resources such as DTDs or
            // entities referenced by the file, so loading depends only on the stream content.
            xmlDoc.XmlResolver = null;

            // Load reads the whole stream at once; malformed XML throws XmlException here and no
            // project is returned.
            xmlDoc.Load(stream);
            XmlNode rootNode = xmlDoc.DocumentElement;
            
            // The check is lenient: a missing Version attribute is accepted and only a value other
            // than 402 is rejected, so Version="401" throws while a root with no Version attribute
            // proceeds.
            var attrVer = rootNode.Attributes[@"Version"];
            if (attrVer != null)
            {
                if (attrVer.Value != "402")
                    throw new Exception(@"Error avs file version");
            }
            // Unknown element names fall through the switch without effect, and a repeated section
            // is loaded again and appended. Order matters: GetScenario only sees scenarios loaded
            // earlier and the header's start scenario, so a Header placed after Scenarios cannot
            // supply ExecScenario targets.
            foreach (XmlNode child in rootNode.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Header":
                        LoadHeader(child, avsProject);
                        break;
                    case "ActiveObjects":
                        LoadActiveObjects(child, avsProject);
                        break;
                    case "Scenarios":
                        LoadScenarios(child, avsProject);
                        break;
                    case "Video":
                        LoadVideoSection(child, avsProject);
                        break;
                }
            }
            return avsProject;
        }
        /// <summary>
        /// The indexer returns the first child element with the given name, so later duplicates are
        /// ignored and absent elements leave the project's values untouched.
        /// </summary>
        private static void LoadHeader(XmlNode child, AvsProject avsProject)
        {
            var node = child[@"Author"];
            if (node != null) avsProject.Authors = node.InnerText;

            node = child[@"Description"];
            if (node != null) avsProject.Descriptions = node.InnerText;

            node = child[@"StartScenarioId"];
            if (node != null)
            {
                uint n;
                // A non-numeric id makes TryParse write 0, so StartScenario becomes a Scenario
                // with id 0 rather than staying unset.
                uint.TryParse(node.InnerText, out n);
                // This is a new Scenario carrying only the id, not one of the objects built by
                // LoadScenarios; GetScenario falls back to it only when no loaded scenario has the
                // same id.
                avsProject.StartScenario = new Scenario(n);
            }
            
            // The web project id is kept as raw text without parsing.
            node = child[@"WebProjectId"];
            if (node != null) avsProject.WebProjectId = node.InnerText;
        }
        /// <summary>
        /// Builds one ActiveObject per ActiveObject child and sets each property only when its
        /// element or attribute exists. The object is appended to the project after all of its
        /// parts are read.
        /// </summary>
        private static void LoadActiveObjects(XmlNode child, AvsProject avsProject)
        {
            foreach (XmlNode node in child.ChildNodes)
            {
                // The name check also skips comment and whitespace nodes, whose names begin with
                // #.
                if (node.Name != @"ActiveObject") continue;
                // t is reset for each object, so a missing Id gives id 0 instead of the previous
                // object's id. The same variable is then reused as scratch space for the enum
                // fields below.
                uint t = 0;
                var attr = node.Attributes[@"Id"];
                if (attr != null)
                    uint.TryParse(attr.Value, out t);

                var p = ActiveObject.CreateSingle(t);
                attr = node.Attributes[@"Name"];
                if (attr != null)
                    p.Title = attr.Value;

                attr = node.Attributes[@"Description"];
                if (attr != null)
                    p.Description = attr.Value;

                var subNode = node[@"ObjectType"];
                if (subNode != null)
                {
                    uint.TryParse(subNode.Value, out t);
                    // The uint is narrowed to short before the enum cast, which in the default
                    // unchecked context keeps only the low 16 bits: 65537 becomes 1.
                    p.Type = (ActiveObjectLinkType) (short) t;
                }

                // Popup settings are nested under a Popup element; each one is assigned only when
                // its element is present, otherwise the object keeps what CreateSingle gave it.
                subNode = node[@"Popup"];
                if (subNode != null)
                {
                    // Popup
                    var n = subNode[@"Type"];
                    if (n != null)
                    {
                        uint.TryParse(n.Value, out t);
                        // Narrowing to byte keeps only the low 8 bits, so 258 becomes 2. The same
                        // narrowing applies to the size types and the sidebar location below.
                        p.PopupType = (ActiveObjectPopupType) (byte) t;
                    }
                    n = subNode[@"СloseButton"];
                    if (n != null)
                    {
                        bool b;
                        bool.TryParse(n.Value, out b);
                        p.PopupСloseButton = b;
                    }
                    n = subNode[@"Behaviour"];
                    if (n != null)
                    {
                        uint.TryParse(n.Value, out t);
                        // EnableBehaviour is cast straight from the uint, and enum casts enforce
                        // no range, so numbers without a named member pass through unchanged.
                        p.PopupBehaviour = (EnableBehaviour) t;
                    }
                    n = subNode[@"Content"];
                    if (n != null)
                    {
                        p.PopupContent = n.Value;
                    }
                    n = subNode[@"Position"];
                    if (n != null)
                    {
                        var nn = n[@"X"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PopupLeftTopX = s;
                        }
                        nn = n[@"Y"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PopupLeftTopY = s;
                        }
                    }
                    n = subNode[@"Sizes"];
                    if (n != null)
                    {
                        attr = n.Attributes[@"Type"];
                        if (attr != null)
                        {
                            uint.TryParse(attr.Value, out t);
                            p.PopupSizeType = (VisualObjectSizeType) (byte) t;
                        }
                        var nn = n[@"Width"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PopupWidth = s;
                        }
                        nn = n[@"Height"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PopupHeight = s;
                        }
                    }
                    n = subNode[@"Anchor"];
                    if (n != null)
                    {
                        var nn = n[@"X"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PopupAnchorX = s;
                        }
                        nn = n[@"Y"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PopupAnchorY = s;
                        }
                    }
                    n = subNode[@"Color"];
                    if (n != null)
                    {
                        // ColorConverter accepts named colors and hex forms such as #FF336699. A
                        // string it cannot convert throws, and since nothing here catches it, the
                        // whole load fails.
                        p.PopupColor = (Color)(ColorConverter.ConvertFromString(n.InnerText));
                    }
                }

                // Sidebar settings follow the same pattern as Popup, with the addition of
                // location, transparency and splitter values.
                subNode = node[@"Sidebar"];
                if (subNode != null)
                {
                    // Sidebar
                    var n = subNode[@"Behaviour"];
                    if (n != null)
                    {
                        uint.TryParse(n.Value, out t);
                        p.SidebarBehaviour = (EnableBehaviour) t;
                    }
                    n = subNode[@"СloseButton"];
                    if (n != null)
                    {
                        bool b;
                        bool.TryParse(n.Value, out b);
                        p.SidebarСloseButton = b;
                    }
                    n = subNode[@"Size"];
                    if (n != null)
                    {
                        // The size type comes from a Type attribute on the Size element itself.
                        // The size amount is assigned whenever Size exists, even without that
                        // attribute, and is 0 when the parse fails.
                        attr = n.Attributes[@"Type"];
                        {
                            if (attr != null)
                            {
                                uint.TryParse(attr.Value, out t);
                                p.SidebarSizeType = (VisualObjectSizeType) (byte) t;
                            }
                        }
                        int s;
                        int.TryParse(n.Value, out s);
                        p.SidebarSize = s;
                    }
                    n = subNode[@"Content"];
                    if (n != null)
                    {
                        p.SidebarContent = n.Value;
                    }
                    n = subNode[@"Location"];
                    if (n != null)
                    {
                        uint.TryParse(n.Value, out t);
                        p.SidebarLocation = (ActiveObjectSidebarLocation) (byte) t;
                    }
                    n = subNode[@"Color"];
                    if (n != null)
                    {
                        // Same conversion as the popup color: an unconvertible string throws and
                        // aborts the load.
                        p.SidebarColor = (Color)(ColorConverter.ConvertFromString(n.InnerText));
                    }
                    n = subNode[@"Transparency"];
                    if (n != null)
                    {
                        int s;
                        int.TryParse(n.Value, out s);
                        p.SidebarTransparency = s;
                    }
                    n = subNode[@"Splitter"];
                    if (n != null)
                    {
                        bool b;
                        bool.TryParse(n.Value, out b);
                        p.SidebarSplitter = b;
                    }
                }
                // Picture holds the picture's position, size and content, plus a mouse pointer
                // picture and its hot spot.
                subNode = node[@"Picture"];
                if (subNode != null)
                {
                    // Picture
                    var n = subNode[@"Behaviour"];
                    if (n != null)
                    {
                        uint.TryParse(n.Value, out t);
                        p.PictureBehaviour = (EnableBehaviour) t;
                    }
                    n = subNode[@"Position"];
                    if (n != null)
                    {
                        var nn = n[@"X"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PicturePosX = s;
                        }
                        nn = n[@"Y"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PicturePosY = s;
                        }
                    }
                    n = subNode[@"Url"];
                    if (n != null)
                    {
                        p.PictureContent = n.Value;
                    }
                    n = subNode[@"Sizes"];
                    if (n != null)
                    {
                        var nn = n[@"Width"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PictureWidth = s;
                        }
                        nn = n[@"Height"];
                        if (nn != null)
                        {
                            int s;
                            int.TryParse(nn.Value, out s);
                            p.PictureHeight = s;
                        }
                    }
                    n = subNode[@"MousePicture"];
                    if (n != null)
                    {
                        p.MousePicture = n.Value;
                    }
                    n = subNode[@"MousePictureHotShot"];
                    if (n != null)
                    {
                        var nn = n[@"X"];
                        if (nn != null)
                        {
                            byte b;
                            // byte.TryParse rejects anything outside 0 to 255, so a hot spot of
                            // 300 is stored as 0 instead of being wrapped.
                            byte.TryParse(nn.Value, out b);
                            p.MousePictureHotShotX = b;
                        }
                        nn = n[@"Y"];
                        if (nn != null)
                        {
                            byte b;
                            byte.TryParse(nn.Value, out b);
                            p.MousePictureHotShotY = b;
                        }
                    }
                }

                // These settings sit directly on the ActiveObject element rather than inside
                // Popup, Sidebar or Picture, and are read whether or not those sections exist.
                var sn = node[@"PauseMouseBehaviour"];
                if (sn != null)
                {
                    int a;
                    int.TryParse(sn.Value, out a);
                    p.PauseMouseBehaviour = (EnableBehaviour) a;
                }
                sn = node[@"IsEternal"];
                if (sn != null)
                {
                    bool b;
                    bool.TryParse(sn.Value, out b);
                    p.IsEternal = b;
                }
                sn = node[@"LinkInPopup"];
                if (sn != null)
                {
                    bool b;
                    bool.TryParse(sn.Value, out b);
                    p.LinkInPopup = b;
                }
                sn = node[@"LinkInSidebar"];
                if (sn != null)
                {
                    bool b;
                    bool.TryParse(sn.Value, out b);
                    p.LinkInSidebar = b;
                }

                // The object is added only after every section is read, so an exception while
                // converting one of its colors drops it along with the rest of the load.
                avsProject.ActiveObjects.Add(p);
            }
        }
        /// <summary>
        /// Builds scenarios and their command lists. Each Scenario is appended to the project
        /// before its commands are parsed, so an ExecScenario command can target its own scenario
        /// or any earlier one.
        /// </summary>
        private static void LoadScenarios(XmlNode child, AvsProject avsProject)
        {
            // These scratch values persist across all scenarios and commands and are not reset per
            // command. A read whose element is absent therefore keeps the previous value: a
            // PlayFile command without ToVideoFileId gets the file id parsed for an earlier
            // command.
            uint t = 0, p = 0, z = 0;
            double d = 0;
            foreach (XmlNode node in child.ChildNodes)
            {
                if (node.Name != @"Scenario") continue;
                var attr = node.Attributes[@"Id"];
                // When Id is missing, t still holds whatever the previous scenario's parsing left
                // in it, and the new scenario takes that as its id. Only the first scenario starts
                // from 0.
                if (attr != null) uint.TryParse(attr.Value, out t);
                var p1 = new Scenario(t);
                avsProject.Scenarios.Add(p1);

                attr = node.Attributes[@"Name"];
                if (attr != null) p1.Name = attr.Value;

                attr = node.Attributes[@"Description"];
                if(attr != null)
                    p1.Description = attr.Value;

                // t is cleared here so a missing FirstFileId gives VideoFile(0) rather than the
                // scenario id. It is cleared again below, so a first command with no Type
                // attribute and no FirstFrame gets type 0.
                t = 0;
                var subNode = node[@"FirstFileId"];
                if (subNode != null)
                {
                    uint.TryParse(subNode.Value, out t);
                }
                p1.FirstFile = new VideoFile(t);
                t = 0;
                                
                subNode = node[@"FirstFrame"];
                if (subNode != null)
                {
                    uint.TryParse(subNode.Value, out t);
                    p1.FirstFrame = t;
                }
                
                subNode = node[@"ScenarioCommands"];
                if (subNode != null)
                {
                    foreach (XmlNode n in subNode.ChildNodes)
                    {
                        if (n.Name != @"Command") continue;
                        attr = n.Attributes[@"Type"];
                        if (attr != null)
                        {
                            // A missing Type attribute leaves t at the last value parsed, often
                            // the previous command's StartFrame, and that number then decides the
                            // command class.
                            uint.TryParse(attr.Value, out t);
                        }

                        // The command is created already bound to its scenario; its concrete class
                        // follows the type value as mapped in CreateScenarioCommand.
                        var p2 = CreateScenarioCommand((ScenarioCommandType)t, p1);
                                
                        attr = n.Attributes[@"Name"];
                        if (attr != null)
                        {
                        }
                        // The file and start frame apply to every command type and are read from
                        // the element text. A failed parse stores 0 and still assigns the
                        // property.
                        var nn = n[@"VideoFileId"];
                        if (nn != null)
                        {
                            uint.TryParse(nn.InnerText, out t);
                            p2.VideoFile = new VideoFile(t);
                        }
                        nn = n[@"StartFrame"];
                        if (nn != null)
                        {
                            uint.TryParse(nn.InnerText, out t);
                            p2.ExecuteFrame = t;
                        }
                        // The target file and end frame are only staged in p and z here. They are
                        // applied below for PlayFile and PlayCycle and ignored for the other
                        // types.
                        nn = n[@"ToVideoFileId"];
                        if (nn != null)
                        {
                            uint.TryParse(nn.InnerText, out p);
                        }                        
                        nn = n[@"EndFrame"];
                        if (nn != null)
                        {
                            uint.TryParse(nn.InnerText, out z);
                        }

                        // The casts rely on CreateScenarioCommand having built the matching class
                        // for this type. For example, ToVideoFileId 7 with EndFrame 120 gives
                        // ToFile id 7 and ToFrame 120.
                        if (p2.Type == ScenarioCommandType.PlayFile)
                        {
                            ((PlayFileCommand)p2).ToFile = new VideoFile(p);
                            ((PlayFileCommand)p2).ToFrame = z;
                        }

                        if (p2.Type == ScenarioCommandType.PlayCycle)
                        {
                            ((PlayCycleCommand)p2).ToFile = new VideoFile(p);
                            ((PlayCycleCommand)p2).ToFrame = z;
                        }

                        if (p2.Type == ScenarioCommandType.PlaySpeed)
                        {
                            nn = n[@"ToSpeed"];
                            if (nn != null)
                            {
                                double.TryParse(nn.Value, out d);
                                ((PlaySpeedCommand) p2).ToSpeed = d;
                            }
                        }
                        if (p2.Type == ScenarioCommandType.Pause)
                        {
                            nn = n[@"Delay"];
                            if (nn != null)
                            {
                                uint.TryParse(nn.Value, out p);
                                ((PauseCommand) p2).Delay = p;
                            }
                        }
                        // The target is resolved immediately through GetScenario, so an id that
                        // only appears in a later Scenario element produces a null target.
                        if (p2.Type == ScenarioCommandType.ExecScenario)
                        {
                            nn = n[@"ToScenarioId"];
                            if (nn != null)
                            {
                                uint.TryParse(nn.Value, out p);
                                ((ExecuteScenarioCommand) p2).ToScenario = GetScenario(p, avsProject);
                            }
                        }
                        // Commands are appended in document order, after all of their fields are
                        // set.
                        p1.Commands.Add(p2);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the video list. Each child of Video acts as a wrapper whose first VideoFile child
        /// element describes one file, and wrappers without one are skipped. Each file is appended
        /// only after all of its frames are built.
        /// </summary>
        private static void LoadVideoSection(XmlNode child, AvsProject avsProject)
        {
            // t and start are shared scratch space across files; a missing Id attribute gives the
            // new file the previous file's id.
            uint t = 0, start = 0;
            int x = 0;

            foreach (XmlNode node in child.ChildNodes) {
                var sn = node[@"VideoFile"];

                if (sn == null) continue;
                var attr = sn.Attributes[@"Id"];
                if (attr != null) uint.TryParse(attr.Value, out t);
                var p = new VideoFile(t);

                var sn1 = sn[@"Uri"];
                // The Uri constructor needs an absolute URI here; relative or malformed text
                // throws UriFormatException and ends the load.
                if (sn1 != null) p.Uri = new Uri(sn1.InnerText);

                sn1 = sn[@"DurationFrames"];
                if (sn1 != null)
                {
                    uint.TryParse(sn1.Value, out start);
                    p.DurationFrames = start;
                }

                sn1 = sn[@"DurationTimes"];
                if (sn1 != null)
                {
                    uint.TryParse(sn1.Value, out start);
                    // The number is taken as TimeSpan ticks of 100 nanoseconds, so 10000000 means
                    // one second, and the uint range caps the duration near 429 seconds.
                    p.Duration = new TimeSpan(start);
                }
                sn1 = sn[@"FrameRate"];
                if (sn1 != null)
                {
                    uint.TryParse(sn1.Value, out start);
                    p.FrameRate = start;
                }
                sn1 = sn[@"Size"];
                if (sn1 != null)
                {

                    var sn2 = sn1[@"Width"];
                    if (sn2 != null)
                    {
                        uint.TryParse(sn2.Value, out start);
                        p.VideoWidth = start;
                    }
                    sn2 = sn1[@"Height"];
                    if (sn2 != null)
                    {
                        uint.TryParse(sn2.Value, out start);
                        p.VideoHeight = start;
                    }
                }
                
                sn1 = sn[@"GridSize"];
                if (sn1 != null)
                {
                    var sn2 = sn1[@"X"];
                    if (sn2 != null)
                    {
                        uint.TryParse(sn2.Value, out start);
                    }
                    sn2 = sn1[@"Y"];
                    if (sn2 != null)
                    {
                        uint.TryParse(sn2.Value, out start);
                    }
                }
                // CellSize is parsed as a signed int, unlike the unsigned dimensions above.
                sn1 = sn[@"CellSize"];
                if (sn1 != null)
                {
                    int.TryParse(sn1.Value, out x);
                    p.CellSize = x;
                }
                sn1 = sn[@"Frames"];
                if (sn1 != null)
                {
                    // Every child of Frames is treated as a frame. It must be an element carrying
                    // both the Start and Count attributes, because they are read with no presence
                    // check. A failed parse stores 0.
                    foreach (XmlNode k in sn1.ChildNodes)
                    {
                        var frame = new Frame();
                        attr = k.Attributes[@"Start"];
                        uint.TryParse(attr.Value, out start);
                        frame.StartVideoFrame = start;
                        attr = k.Attributes[@"Count"];
                        uint.TryParse(attr.Value, out start);
                        frame.CountVideoFrames = start;

                        // Markers are looked up on the frame element. A frame without them has
                        // no markers.
                        var ssn = k[@"Markers"];
                        // This if guards only the foreach. Reassigning ssn inside the loop does
                        // not disturb iteration, because the foreach already holds the enumerator
                        // over the Markers children.
                        if (ssn != null)
                        foreach (XmlNode m in ssn.ChildNodes)
                        {
                            var nn = new Marker();

                            attr = m.Attributes[@"ObjId"];
                            if (attr != null) 
                            {
                                uint.TryParse(attr.Value, out start);
                                // The object id is narrowed to short, so values above 32767 wrap
                                // to negative numbers: 40000 becomes -25536.
                                nn.IdActiveObject = (short) start;
                            }
                            ssn = m[@"Position"];
                            if (ssn != null)
                            {
                                var ssn1 = ssn[@"X"];
                                if (ssn1 != null)
                                {
                                    uint.TryParse(ssn1.Value, out start);
                                    // Coordinates are narrowed to ushort, keeping only the low 16
                                    // bits: 70000 becomes 4464.
                                    nn.X = (ushort) start;
                                }
                                ssn1 = ssn[@"Y"];
                                if (ssn1 != null)
                                {
                                    uint.TryParse(ssn1.Value, out start);
                                    nn.Y = (ushort)start;
                                }
                            }

                            // Markers are stored in the frame's ObjectMapList alongside the maps
                            // added below.
                            frame.ObjectMapList.Markers.Add(nn);
                        }

                        // Maps
                        sn1 = k[@"Maps"];
                        // sn1 is reused for Maps while the outer loop is still enumerating the
                        // Frames children. The enumerator was taken when the loop started, so
                        // iteration still continues over Frames.
                        if (sn1 != null)
                        {
                            foreach (XmlNode m in sn1.ChildNodes)
                            {
                                var map = new ObjectMap();

                                attr = m.Attributes[@"ObjId"];
                                {
                                    if (attr != null)
                                    {
                                        uint.TryParse(attr.Value, out start);
                                        // ObjectId becomes the key under which the map is added to
                                        // the frame below. A missing ObjId attribute leaves
                                        // whatever ObjectId a new ObjectMap starts with.
                                        map.ObjectId = start;
                                    }
                                }
                                ssn = m[@"Start"];
                                if (ssn != null)
                                {
                                    var ssn1 = ssn[@"X"];
                                    if (ssn1 != null)
                                    {
                                        uint.TryParse(ssn1.Value, out start);
                                        map.StartX = (ushort) start;
                                    }
                                    ssn1 = ssn[@"Y"];
                                    if (ssn1 != null)
                                    {
                                        uint.TryParse(ssn1.Value, out start);
                                        map.StartY = (ushort)start;
                                    }
                                }
                                ssn = m[@"Min"];
                                if (ssn != null)
                                {
                                    var ssn1 = ssn[@"X"];
                                    if (ssn1 != null)
                                    {
                                        uint.TryParse(ssn1.Value, out start);
                                        map.MinX = (ushort) start;
                                    }
                                    ssn1 = ssn[@"Y"];
                                    if (ssn1 != null)
                                    {
                                        uint.TryParse(ssn1.Value, out start);
                                        map.MinY = (ushort)start;
                                    }
                                }
                                ssn = m[@"Max"];
                                if (ssn != null)
                                {
                                    var ssn1 = ssn[@"X"];
                                    if (ssn1 != null)
                                    {
                                        uint.TryParse(ssn1.Value, out start);
                                        map.MaxX = (ushort) start;
                                    }
                                    ssn1 = ssn[@"Y"];
                                    if (ssn1 != null)
                                    {
                                        uint.TryParse(ssn1.Value, out start);
                                        map.MaxY = (ushort)start;
                                    }
                                }
                                ssn = m[@"Markup"];
                                if (ssn != null)
                                {
                                    foreach (XmlNode l in ssn.ChildNodes)
                                    {
                                        // Both bounds start at 0, so a block without Start or End
                                        // attributes keeps 0 for them.
                                        var nn = new MarkupBlock { Start = 0, End = 0 };

                                        attr = l.Attributes[@"Start"];
                                        if (attr != null)
                                        {
                                            uint.TryParse(attr.Value, out start);
                                            nn.Start = (ushort)start;
                                        }
                                        attr = l.Attributes[@"End"];
                                        if (attr != null)
                                        {
                                            uint.TryParse(attr.Value, out start);
                                            // End is applied only when the Start already read is
                                            // not 65534, so Start must be parsed first. Start=5
                                            // with End=10 gives 5 to 10, while Start=65534 with
                                            // End=10 leaves End at 0.
                                            if (nn.Start != 65534) nn.End = (ushort)start;
                                        }

                                        map.Map.Add(nn);
                                    }
                                }
                                // The map is added only after all of its Markup blocks are filled,
                                // keyed by its ObjectId.
                                frame.ObjectMapList.Add(map.ObjectId, map);
                            }
                        }
                        p.Frames.Add(frame);
                    }
                }
                avsProject.Videos.Add(p);
            }
        }
        /// <summary>
        /// Maps a command type value to a new command bound to the given scenario. Any value not
        /// listed, including unknown numbers cast from the file, returns null.
        /// </summary>
        private static ScenarioCommand CreateScenarioCommand(ScenarioCommandType tp, Scenario scenario)
        {
            ScenarioCommand command = null;
            switch (tp)
            {
                case ScenarioCommandType.PlayFile:
                    command = new PlayFileCommand(scenario);
                    break;
                case ScenarioCommandType.PlayCycle:
                    command = new PlayCycleCommand(scenario);
                    break;
                case ScenarioCommandType.Pause:
                    command = new PauseCommand(scenario);
                    break;
                case ScenarioCommandType.ExecScenario:
                    command = new ExecuteScenarioCommand(scenario);
                    break;
                case ScenarioCommandType.PlaySpeed:
                    command = new PlaySpeedCommand(scenario);
                    break;
                case ScenarioCommandType.PlayStop:
                    command = new PlayStopCommand(scenario);
                    break;
                case ScenarioCommandType.SoundOff:
                    command = new SoundOffCommand(scenario);
                    break;
                case ScenarioCommandType.SoundOn:
                    command = new SoundOnCommand(scenario);
                    break;
            }
            return command;
        }
        /// <summary>
        /// Searches the scenarios loaded so far in list order, and the first match wins.
        /// </summary>
        private static Scenario GetScenario(uint id, AvsProject avs) {
            foreach (var scenario in avs.Scenarios) {
                if (scenario.ID == id) return scenario;
            }
            // The header's StartScenario is checked only after the list, and null is returned when
            // neither matches.
            if (avs.StartScenario != null && avs.StartScenario.ID == id)
                return avs.StartScenario;
            return null;
        }
    }
}
