/*
 * Holds game-wide constants and settings: collision and leaderboard enums, and the state and
 * message names passed as strings to the state machine and messenger. Window, world and level
 * sizes are read from a ConfigContent asset, so LoadConfig must run before any size or title
 * property is read, since each dereferences the loaded content. Screen types are also mapped to
 * their clickable rectangles, which are laid out for a 1280 by 720 screen and scaled to the
 * current window by translate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ExEngine;


namespace GarteRio
{
    public class Config
    {
        /// <summary>
        /// Collision pair identifiers. WORLD is fixed at 0 and each later member takes the next
        /// integer, so ENEMY18_BOSS is 14, and inserting a member renumbers everything after it.
        /// </summary>
        public enum COL_ID
        { 
            WORLD=0,
            CONVEXPOINT_SHIP,
            SHIP_ENEMY,
            POINT_ENEMY,
            ITEM_ENEMY,
            ITEM_SHIP,
            ENEMY_ENEMY,
            ENEMY_TRIANGLE,
            ENEMY_WORLD,
            TRIANGLE_BREAKER,
            TRIANGLE_EATER,
            BOMB_ENEMY,
            TRIANGLEBOMB_ENEMY,
            ENEMY_WALL,
            ENEMY18_BOSS
        }

        /// <summary>
        /// Leaderboard indices; the Scoreboard's page index reads the same boards (0 = total).
        /// </summary>
        public enum Leaderboard
        {
            TOTAL = 0,
            CHAPTER1 = 1,
            CHAPTER2 = 2,
            CHAPTER3 = 3
        }

        // state name
        public const string STATE_LOGO = "STATE_LOGO";
        public const string STATE_LOADING = "STATE_LOADING";
        /// <summary>
        /// BuyThisGame ends in STATE_SAVING or STATE_MAINMENU by sending one of these names with
        /// MSG_SET_STATE.
        /// </summary>
        public const string STATE_SAVING = "STATE_SAVING";
        public const string STATE_TITLESCREEN = "STATE_TITLESCREEN";
        public const string STATE_MAINMENU = "STATE_MAINMENU";
        public const string STATE_GAME_LOADING = "STATE_GAME_LOADING";
        public const string STATE_GAME = "STATE_GAME";
        public const string STATE_OVER = "STATE_OVER";
        public const string STATE_EXIT = "STATE_EXIT";
        public const string STATE_WIN = "STATE_WIN";
        public const string STATE_BUYTHISGAME = "STATE_BUYTHISGAME";

        // message
        public const string MSG_GAME_ACTIVE_CHANGE = "MSG_GAME_ACTIVE_CHANGE";
        /// <summary>
        /// BuyThisGame registers an Action&lt;bool&gt; for this message; a false payload means the
        /// game has left trial mode.
        /// </summary>
        public const string MSG_GAME_TRIALMODE_CHANGE = "MSG_GAME_TRIALMODE_CHANGE";
        public const string MSG_REQ_TUTORIAL_CHAPTER = "MSG_REQ_TUTORIAL_CHAPTER";
        public const string MSG_TUTORIAL_END = "MSG_TUTORIAL_END";
        public const string MSG_TUT_REQ_ITEM_STATE = "MSG_TUT_REQ_ITEM_STATE";
        public const string MSG_TUT_ITEM_END = "MSG_TUT_ITEM_END";
        public const string MSG_TUT_REQ_ENEMY_STATE = "MSG_TUT_REQ_ENEMY_STATE";
        public const string MSG_TUT_ENEMY_END = "MSG_TUT_ENEMY_END";
        public const string MSG_START_LOADING = "MSG_START_LOADING";
        public const string MSG_TRIANGLE_GUIDE = "MSG_TRIANGLE_GUIDE";
        public const string MSG_TRIANGLE_CREATE = "MSG_TRIANGLE_CREATE";
        public const string MSG_TRIANGLE_SHRINK = "MSG_TRIANGLE_SHRINK";
        public const string MSG_TRIANGLE_BROKEN = "MSG_TRIANGLE_BROKEN";
        public const string MSG_TRIANGLE_EATEN = "MSG_TRIANGLE_EATEN";
        public const string MSG_ENEMY_SPAWN = "MSG_ENEMY_SPAWN";
        public const string MSG_ENEMY_DIE = "MSG_ENEMY_DIE";
        public const string MSG_ENEMY_DIE_BOMB = "MSG_EMEMY_DIE_BOMB";
        public const string MSG_ENEMY_KILLED_BY_SHADOW = "MSG_ENEMY_KILLED_BY_SHADOW";
        public const string MSG_ENEMY_UPDATELIGHTING = "MSG_ENEMY_UPDATELIGHTING";
        public const string MSG_SCORE_UPDATE = "MSG_SCORE_UPDATE";
        public const string MSG_REQ_BOMB_COUNT = "MSG_REQ_BOMB_COUNT";
        public const string MSG_REQ_SHIP_POS = "MSG_REQ_SHIP_POS";
        public const string MSG_REQ_SHIP_RADIUS = "MSG_REQ_SHIP_RADIUS";
        public const string MSG_REQ_SHIP_DIR = "MSG_REQ_SHIP_DIR";
        public const string MSG_REQ_SHIP_EVOLVE = "MSG_REQ_SHIP_EVOLVE";
        public const string MSG_REQ_POINT_POS = "MSG_REQ_POINT_POS";
        public const string MSG_REQ_ENEMY_POS = "MSG_REQ_ENEMY_POS";
        public const string MSG_REQ_WORLD_BOUNDARY = "MSG_REQ_WORLD_BOUNDARY";
        public const string MSG_REQ_POINT_IN_MAP = "MSG_REQ_POINT_IN_MAP";
        public const string MSG_POINT_DIE = "MSG_POINT_DIE";
        public const string MSG_SHIP_DIE = "MSG_SHIP_DIE";
        public const string MSG_SHIP_CAPTURED = "MSG_SHIP_CAPTURED";
        public const string MSG_USER_EVOLVED = "MSG_USER_EVOLVED";
        public const string MSG_LEVEL_START = "MSG_LEVEL_START";
        public const string MSG_LEVEL_CLEAR = "MSG_LEVEL_CLEAR";
        public const string MSG_LEVEL_BEGINWARNING = "MSG_LEVEL_BEGINWARNING";
        public const string MSG_LEVEL_ENDWARNING = "MSG_LEVEL_ENDWARNING";
        public const string MSG_MAP_EXTENEDED = "MSG_MAP_EXTENEDED";
        public const string MSG_MAP_ACTIVATED = "MSG_MAP_ACTIVATED";
        public const string MSG_MAP_DEACTIVATED = "MSG_MAP_DEACTIVATED";
        public const string MSG_MAP_CHECK_ACTIVATE = "MSG_MAP_CHECK_ACTIVATE";
        public const string MSG_REQ_CONVEX_POINT_LIST = "MSG_REQ_CONVEX_POINT_LIST";
        public const string MSG_ENEMY_MAP_TRAPPED = "MSG_ENEMY_MAP_TRAPPED";
        public const string MSG_ENEMY_MAP_CLEAR = "MSG_ENEMY_MAP_CLEAR";
        public const string MSG_BOSS_START = "MSG_BOSS_START";
        public const string MSG_BOSS_END = "MSG_BOSS_END";
        public const string MSG_BOSS_DIE = "MSG_BOSS_DIE";
        public const string MSG_ITEM_DIE = "MSG_ITEM_DIE";
        public const string MSG_ITEM_EATEN = "MSG_ITEM_EATEN";
        public const string MSG_BOMB_EXPLODE = "MSG_BOMB_EXPLODE";
        public const string MSG_BOMB_EXPLODE_FINISH = "MSG_BOMB_EXPLODE_FINISH";
        public const string MSG_CONVEXPOINT_DISABLE = "MSG_CONVEXPOINT_DISABLE";
        public const string MSG_CONVEXPOINT_ENABLE = "MSG_CONVEXPOINT_ENABLE";
        public const string MSG_CONVEXPOINT_POINT = "MSG_CONVEXPOINT_POINT";
        public const string MSG_CHAPTER_INTRO_START = "MSG_CHAPTER_INTRO_START";
        public const string MSG_CHAPTER_INTRO_END = "MSG_CHAPTER_INTRO_END";
        public const string MSG_CHAPTER_OUTRO_START = "MSG_CHAPTER_OUTRO_START";
        public const string MSG_CHAPTER_OUTRO_END = "MSG_CHAPTER_OUTRO_END";
        public const string MSG_TRACE_SHRINK = "MSG_TRACE_SHRINK";
        public const string MSG_TRACE_BEGIN = "MSG_TRACE_BEGIN";
        public const string MSG_TRACE_END = "MSG_TRACE_END";
        public const string MSG_ENEMY18_COL_BOSS = "MSG_ENEMY18_COL_BOSS";
        public const string MSG_MENU_START = "MSG_MENU_START";
        public const string MSG_MENU_END = "MSG_MENU_END";
        public const string MSG_COUNT_ENEMY = "MSG_COUNT_ENEMY";
        public const string MSG_LEVELMENU_EXIT = "MSG_LEVELMENU_EXIT";
        public const string MSG_PAUSEMENU_EXIT = "MSG_PAUSEMENU_EXIT";
        public const string MSG_REQ_USER_SCORE = "MSG_REQ_USER_SCORE";
        public const string MSG_UPDATE_SCOREBOARD = "MSG_UPDATE_SCOREBOARD";
        public const string MSG_UPDATE_CONTROL_OPTION = "MSG_UPDATE_CONTROL_OPTION";

        /// <summary>
        /// The payload is the target state name, as GoToState in BuyThisGame sends it.
        /// </summary>
        public const string MSG_SET_STATE = "MSG_SET_STATE";
        public const string MSG_SET_STATE_GAME = "MSG_SET_STATE_GAME";
        public const string MSG_SET_STATE_MENU = "MSG_SET_STATE_MENU";

        // config content
        private static ConfigContent m_Content;

        // the player name of the local player. All local players
        // currently use the same name for simplicity.
        public static string LOCAL_PLAYER_NAME = "LOCAL_PLAYER";

        /// <summary>
        /// Loads the Config\\Config content asset into m_Content. Until this runs, m_Content is
        /// null and every property below throws on access.
        /// </summary>
        public static void LoadConfig()
        {
            m_Content = ExSingleton<ExContent>.Instance.Load<ConfigContent>("Config\\Config");
        }

        public static string WINDOW_TITLE
        {
            get { return m_Content.WINDOW_TITLE; }
        }

        //Resolution is not constant across different platforms, therefore those value are assigned when initialized 
        public static int WINDOW_WIDTH
        {
            get { return m_Content.WINDOW_WIDTH; }
            // Setters write into the loaded content object, so a new size is seen by every later
            // reader, including translate.
            set { m_Content.WINDOW_WIDTH = value; }
        }

        public static int WINDOW_HEIGHT
        {
            get { return m_Content.WINDOW_HEIGHT; }
            set { m_Content.WINDOW_HEIGHT = value; }
        }

        public static float WORLD_WIDTH
        {
            // World and level sizes and the speed scale are read-only and come straight from the
            // content asset.
            get { return m_Content.WORLD_WIDTH; }
        }

        public static float WORLD_HEIGHT
        {
            get { return m_Content.WORLD_HEIGHT; }
        }

        public static float LEVEL_WIDTH
        {
            get { return m_Content.LEVEL_WIDTH; }
        }

        public static float LEVEL_HEIGHT
        {
            get { return m_Content.LEVEL_HEIGHT; }
        }

        public static float SPEED_SCALE
        {
            get { return m_Content.SPEED_SCALE; }
        }

        public static string GetGameVersion()
        {
            // Joins the fixed prefix with the four-part version taken from the executing
            // assembly's metadata at run time.
            return "Trino " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string TEST_LEVEL_FILE = "";
        public static int TEST_CHAPTER = 0;
        public static int TEST_LEVEL = 0;

        /// <summary>
        /// Converts a rectangle authored for 1280 by 720 to the current window. X and width are
        /// scaled by WINDOW_WIDTH/1280, and Y and height by WINDOW_HEIGHT/720. Each result is
        /// truncated toward zero. At 1920 by 1080 both factors are 1.5, so (717,460,130,110)
        /// becomes (1075,690,195,165), with 1075.5 cut to 1075.
        /// </summary>
        public static Rectangle translate(Rectangle rect)
        {
            // Dividing an int by a float literal gives a float ratio, so windows smaller than the
            // reference scale down instead of collapsing to zero.
            float scaleX = Config.WINDOW_WIDTH / 1280.0f;
            float scaleY = Config.WINDOW_HEIGHT / 720.0f;
            return new Rectangle((int)(rect.X * scaleX), (int)(rect.Y * scaleY), (int)(rect.Width * scaleX), (int)(rect.Height * scaleY));
        }

        /// <summary>
        /// Picks the hit rectangles by exact Type equality, so a subclass of a listed screen
        /// matches none of the branches. An entry's position in its array is its only label, and
        /// the trailing comments name each slot, so reordering entries changes which button a given
        /// index means.
        /// </summary>
        public static Rectangle[] GetMouseRect(Type place)
        {
            Rectangle[] ret = null;
            if (typeof(MainMenu) == place)
            {
                ret = new Rectangle[]
                { 
                    new Rectangle(717,460,130,110), //play
                    new Rectangle(642,460,65,110),  //evolution
                    new Rectangle(857,460,65,110),  //scoreboard
                    new Rectangle(932,644,111,47)   //exit
                };
            }
            else if (typeof(ScoreBoard) == place)
            {
                // The back rectangle (1057,641,103,50) recurs on ScoreBoard, Pause, Options,
                // LevelSelect, Instruction, ExitConfirm and Credits, but at a different index in
                // each array: 2, 5, 7, 7, 2, 2 and 0.
                ret = new Rectangle[]
                {
                    new Rectangle(85,327,60,70),    //playerNameLeft
                    new Rectangle(1135,327,60,70),      //playerNameRight
                    new Rectangle(1057,641,103,50),     //back
                    new Rectangle(346,37,40,40),                  //typeLeft
                    new Rectangle(900,37,40,40)               //typeRight
                };
            }
            else if (typeof(Pause) == place)
            {
                // Pause rows share X 538 and a 164 by 36 size and are stacked at Y steps
                // alternating between 34 and 36.
                ret = new Rectangle[]
                {
                    new Rectangle(538,326,164,36),  //resume
                    new Rectangle(538,360,164,36),  //restart
                    new Rectangle(538,396,164,36),  //evolution
                    new Rectangle(538,430,164,36),  //nextlevel
                    new Rectangle(538,466,164,36),  //exit
                    new Rectangle(1057,641,103,50)  //back
                };
            }
            else if (typeof(Over) == place)
            {
                ret = new Rectangle[]
                {
                    new Rectangle(723,596,154,50) ,//retry
                    new Rectangle(933,596,154,50) ,//exit
                };
            }
            else if (typeof(Options) == place)
            {
                // The rumble buttons at indices 5 and 6 come after resolution and control scheme
                // in the array but sit higher on screen, so index order does not follow vertical
                // layout here.
                ret = new Rectangle[]
                { 
                    new Rectangle(477,96,375,36),  //language
                    new Rectangle(477,138,375,36),  //sound
                    new Rectangle(477,180,375,36),  //textstyle
                    new Rectangle(477,537,375,36),  //resolution
                    new Rectangle(477,580,375,36),  //controlcheme
                    new Rectangle(456,282,371,52),  //rumbleon
                    new Rectangle(456,383,371,52),  //rumbleoff
                    new Rectangle(1057,641,103,50)  //back
                };
            }
            else if (typeof(LevelSelect) == place)
            {
                // LevelSelect repeats MainMenu's first four rectangles, so indices 0 to 3 mean
                // play, evolution, scoreboard and exit on both screens.
                ret = new Rectangle[]
                { 
                    new Rectangle(717,460,130,110), //play
                    new Rectangle(642,460,65,110),  //evolution
                    new Rectangle(857,460,65,110),  //scoreboard
                    new Rectangle(932,644,111,47),   //exit
                    new Rectangle(745,329,65,56),    //minus
                    new Rectangle(752,614,65,56),    //plus
                    new Rectangle(931,641,103,50),    //restart
                    new Rectangle(1057,641,103,50)    //back
                };
            }
            else if (typeof(Instruction) == place)
            {
                ret = new Rectangle[]
                { 
                    new Rectangle(86,328,60,67),   //left
                    new Rectangle(1134,328,60,67),   //right
                    new Rectangle(1057,641,103,50)  //back
                };
            }
            else if (typeof(ExitConfirm) == place)
            {
                // ExitConfirm's two choices share X 595 and are stacked vertically, 46 pixels
                // apart.
                ret = new Rectangle[]
                { 
                    new Rectangle(595,385,78,44), //left
                    new Rectangle(595,431,78,44), //right
                    new Rectangle(1057,641,103,50)  //back
                };
            }
            else if (typeof(LevelResult) == place)
            {
                // LevelResult and Win each return a single exit rectangle, so only index 0 exists
                // for them.
                ret = new Rectangle[]
                { 
                    new Rectangle(898,546,139,44) //exit
                };
            }
            else if (typeof(Credits) == place)
            {
                ret = new Rectangle[]
                {
                    new Rectangle(1057,641,103,50)  //back
                };
            }
            else if (typeof(Win) == place)
            {
                ret = new Rectangle[]
                { 
                    new Rectangle(935,606,141,54) //exit
                };
            }

            // Each call builds fresh arrays, so scaling the entries in place never changes what a
            // later call returns, and a changed window size takes effect on the next call.
            for (int i = 0; i < ret.Length; ++i)
            {
                ret[i] = Config.translate(ret[i]);
            }
            return ret;
        }
    }
}
