/*
 * Maps one-byte tag codes to HeaderBlockType values and back again. Codes fall in three runs: 1 to
 * 8 for active-object fields, 20 to 32 for scenario and scenario-command fields, and 40 to 50 for
 * video fields. The two switches mirror each other, so every listed code round-trips unchanged.
 * Any other byte maps to NaN. NaN or any unlisted type maps back to 0, and Convert turns 0 into
 * NaN again.
 */
using System;

namespace Calmeno.IO
{
    public class HeaderBlockConverter
    {

        /// <summary>
        /// Decodes a stored tag byte. For example, 27 gives ScenarioCommand_TYPE, while 9 or 33,
        /// which fall between the runs, give NaN.
        /// </summary>
        public static HeaderBlockType Convert(byte idHeader)
        {

            switch (idHeader)
            {
                case 0x01: return HeaderBlockType.AciveObject_ID;
                case 0x02: return HeaderBlockType.AciveObject_NAME;
                case 0x03: return HeaderBlockType.AciveObject_DESCRIPTION;
                case 0x04: return HeaderBlockType.AciveObject_LINK_TYPE;
                case 0x05: return HeaderBlockType.AciveObject_LINK_VALUE;
                case 0x06: return HeaderBlockType.AciveObject_LINK_OPTIONS;
                case 0x07: return HeaderBlockType.AciveObject_POPUP;
                case 0x08: return HeaderBlockType.AciveObject_SIDEBAR;
                case 20: return HeaderBlockType.Scenario_ID;
                case 21: return HeaderBlockType.Scenario_NAME;
                case 22: return HeaderBlockType.Scenario_DESCRIPTION;
                case 23: return HeaderBlockType.Scenario_STARTVIDEOFILE_ID;
                case 24: return HeaderBlockType.Scenario_STARTFRAME;
                case 25: return HeaderBlockType.ScenarioCommand_FROM_VIDEOFILE_ID;
                case 26: return HeaderBlockType.ScenarioCommand_FROM_FRAME;
                case 27: return HeaderBlockType.ScenarioCommand_TYPE;
                case 28: return HeaderBlockType.ScenarioCommand_TO_VIDEOFILE_ID;
                case 29: return HeaderBlockType.ScenarioCommand_TO_FRAME;
                case 30: return HeaderBlockType.ScenarioCommand_TO_SPEED;
                case 31: return HeaderBlockType.ScenarioCommand_TO_DELEY;
                case 32: return HeaderBlockType.ScenarioCommand_TO_SCENARIO_ID;
                case 40: return HeaderBlockType.Video_ID;
                case 41: return HeaderBlockType.Video_URL;
                case 42: return HeaderBlockType.Video_DURATION_FRAMES;
                case 43: return HeaderBlockType.Video_DURATION_TIME;
                case 44: return HeaderBlockType.Video_FRAME_RATE;
                case 45: return HeaderBlockType.Video_WIDTH_PIX;
                case 46: return HeaderBlockType.Video_HEIGHT_PIX;
                case 47: return HeaderBlockType.Video_GRID_WIDTH;
                case 48: return HeaderBlockType.Video_GRID_HEIGHT;
                case 49: return HeaderBlockType.Video_GRID_SIZE_CALL;
                case 50: return HeaderBlockType.Video_FRAME_RLE_CODE;
                // Codes 0, 9 to 19, 33 to 39 and anything above 50 have no assigned type.
                default: return HeaderBlockType.NaN;
            }

        }

        /// <summary>
        /// Encodes a type as its tag byte. No listed type uses 0, so 0 marks a type without a code
        /// and decodes back to NaN.
        /// </summary>
        public static byte ConvertBack(HeaderBlockType headerBlockType)
        {

            switch (headerBlockType)
            {
                case HeaderBlockType.AciveObject_ID: return 0x01;
                case HeaderBlockType.AciveObject_NAME: return 0x02;
                case HeaderBlockType.AciveObject_DESCRIPTION: return 0x03;
                case HeaderBlockType.AciveObject_LINK_TYPE: return 0x04;
                case HeaderBlockType.AciveObject_LINK_VALUE: return 0x05;
                case HeaderBlockType.AciveObject_LINK_OPTIONS: return 0x06;
                case HeaderBlockType.AciveObject_POPUP: return 0x07;
                case HeaderBlockType.AciveObject_SIDEBAR: return 0x08;
                case HeaderBlockType.Scenario_ID: return 20;
                case HeaderBlockType.Scenario_NAME: return 21;
                case HeaderBlockType.Scenario_DESCRIPTION: return 22;
                case HeaderBlockType.Scenario_STARTVIDEOFILE_ID: return 23;
                case HeaderBlockType.Scenario_STARTFRAME: return 24;
                case HeaderBlockType.ScenarioCommand_FROM_VIDEOFILE_ID: return 25;
                case HeaderBlockType.ScenarioCommand_FROM_FRAME: return 26;
                case HeaderBlockType.ScenarioCommand_TYPE: return 27;
                case HeaderBlockType.ScenarioCommand_TO_VIDEOFILE_ID: return 28;
                case HeaderBlockType.ScenarioCommand_TO_FRAME: return 29;
                case HeaderBlockType.ScenarioCommand_TO_SPEED: return 30;
                case HeaderBlockType.ScenarioCommand_TO_DELEY: return 31;
                case HeaderBlockType.ScenarioCommand_TO_SCENARIO_ID: return 32;
                case HeaderBlockType.Video_ID: return 40;
                case HeaderBlockType.Video_URL: return 41;
                case HeaderBlockType.Video_DURATION_FRAMES: return 42;
                case HeaderBlockType.Video_DURATION_TIME: return 43;
                case HeaderBlockType.Video_FRAME_RATE: return 44;
                case HeaderBlockType.Video_WIDTH_PIX: return 45;
                case HeaderBlockType.Video_HEIGHT_PIX: return 46;
                case HeaderBlockType.Video_GRID_WIDTH: return 47;
                case HeaderBlockType.Video_GRID_HEIGHT: return 48;
                case HeaderBlockType.Video_GRID_SIZE_CALL: return 49;
                case HeaderBlockType.Video_FRAME_RLE_CODE: return 50;
                // Covers NaN and any enum value not listed above.
                default: return 0x00;
            }
        }

    }
}
