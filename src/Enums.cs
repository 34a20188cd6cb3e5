/// <summary>
/// Enumerations naming the game's creatures, screens, dungeon drawing pieces, directions, turns and
/// wizard fades; all but roomFeatures number their members from zero in order, while roomFeatures
/// holds bit flags.
/// </summary>
public enum creatureTypeIndex {kBlob, kGaldrog, kKnight, kKnightWithShield, kScorpion, kSpider, kStoneGiantWithAxe, kStoneGiantWithClub, kViper, kWizard, kWizardsImage, kWizardWithStars, kWrath}
public enum drawableScreenIndex {kTopScreen, kStatusScreen, kBottomScreen, kMazeScreen}
public enum dungeonTypeIndex {kCeiling, kDoorFront, kDoorLeft, kDoorRight, kHoleDown, kHoleUp, kLadder, kPassageLeft, kPassageRight, kPeekingCreatureLeft, kPeekingCreatureRight, kPeekingMagicCreatureLeft, kPeekingMagicCreatureRight, kSecretDoorFront, kSecretDoorLeft, kSecretDoorRight, kTurnHorizontalLines, kWallFront, kWallLeft, kWallRight}
public enum hand {kLeft, kRight}
public enum mazeDirectionIndex {kUp, kRight, kDown, kLeft, kRightUp, kRightDown, kLeftUp, kLeftDown}
/// <summary>
/// Each room side takes two bits, one for a door and one for a secret door, and its wall value sets
/// both: kWallUp 3 is kDoorUp 1 plus kSecretDoorUp 2, and kWallLeft 192 is 64 plus 128.
/// </summary>
public enum roomFeatures {kWallUp = 3, kWallRight = 12, kWallDown = 48, kWallLeft = 192, kDoorUp = 1, kDoorRight = 4, kDoorDown = 16, kDoorLeft = 64, kSecretDoorUp = 2, kSecretDoorRight = 8, kSecretDoorDown = 32, kSecretDoorLeft = 128}
public enum screenTypeIndex {kBlackScreen, kBlackScreenWithStripe, kWhiteScreen, kWhiteScreenWithStripe, kMazeScreen}
public enum turnDirection {kLeft, kRight, kAround, kTurnNone}
public enum wizardFadeType {kBeforeGame, kAfterWizardsImageDefeated, kOnPlayerDeath, kAfterWinning}
