// The start: it does the host's part that Unity's player would, and no more. It registers the menu (0) and
// the level (1), each built in code from the real classes as a scene file would set them (blank objects
// stand in for art), plays them frame by frame from commands typed one a line, and prints the screen.
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Register empties the scene list before adding, so index 0 is always the menu and index 1 the
// level. LoadScene only records index 0 as pending; nothing is built until a step runs.
Scenes.Register();
SceneManager.LoadScene(0);
// This first step finds no objects. At its end it builds the menu, so the first screen shows the
// menu before any of its scripts have run Awake or Start.
Engine.Step();
Console.WriteLine(Scenes.Screen());
// Commands are read until input ends, when ReadLine gives null. Each known command runs its frames
// and then prints the screen; blank lines and unknown commands print no screen.
for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    // The second word is an optional count: "d 10" gives 10, while "d", "d x" or a bare command
    // give 1. Only a, d, lmb and wait use it; space, rmb, shift and e always run one frame.
    int n = words.Length > 1 && int.TryParse(words[1], out int count) ? count : 1;
    switch (words[0])
    {
        case "a":
        case "d":
            // Only the action's value is set, not its pressed state. The value stays for all n
            // frames and is then zeroed, so the move stops when the command ends.
            Scenes.move.action.value = new Vector2(words[0] == "a" ? -1 : 1, 0);
            Scenes.Frames(n);
            Scenes.move.action.value = new Vector2(0, 0);
            break;
        // The jump action goes through Frames, so wasPressedThisFrame is true for exactly that one
        // step.
        case "space": Scenes.Frames(1, Scenes.jump.action); break;
        // The button is held for all n frames, but its press shows as new only on the first of
        // them.
        case "lmb": Scenes.Frames(n, Mouse.current.leftButton); break;
        case "rmb": Scenes.Frames(1, Mouse.current.rightButton); break;
        case "shift": Scenes.Frames(1, Keyboard.current.leftShiftKey); break;
        case "e": Scenes.Frames(1, Keyboard.current.eKey); break;
        case "wait": Scenes.Frames(n); break;
        // A bare "click" with no button name fails this guard and falls to the unknown-command
        // case.
        case "click" when words.Length > 1:
            // The two frames run even when no button was found.
            if (!Scenes.Click(words[1]))
                Console.WriteLine($"no button {words[1]} on the screen");
            // The scene asked for loads at the end of this frame and first runs in the next.
            Scenes.Frames(2);
            break;
        default:
            Console.WriteLine($"unknown command: {line}");
            continue;
    }
    Console.WriteLine(Scenes.Screen());
}

/// <summary>
/// The Scenes class builds both scenes in code and holds the input references the player reads. It
/// also renders what is live as plain text lines.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These references are static, so every load of the level hands the same two actions to its
    /// new PlayerController. The host's presses therefore keep working across scene loads.
    /// </summary>
    public static readonly InputActionReference move = new(), jump = new();
    /// <summary>
    /// These are layer numbers, and the masks are built as 1 &lt;&lt; layer. Ground 6 gives 64 and
    /// Wall 7 gives 128; the physics queries test mask &amp; 1 &lt;&lt; layer.
    /// </summary>
    const int Ground = 6, Wall = 7;

    public static void Register()
    {
        SceneManager.scenes.Clear();
        // The menu is a single object at the origin with a Buttons script, which Click reaches
        // through Engine.Live.
        SceneManager.scenes.Add(() => Make("menu", 0, 0).AddComponent<Buttons>());
        SceneManager.scenes.Add(Level);
    }

    /// <summary>
    /// Press marks the control as pressed from the next step on, so pressing before the loop makes
    /// the press land on the first of the n steps. With no control given, the frames simply pass.
    /// </summary>
    public static void Frames(int n, ButtonControl held = null)
    {
        held?.Press();
        for (int i = 0; i < n; i++)
            Engine.Step();
        held?.Release();
    }

    // Clicks a button of the Buttons object on the screen.
    public static bool Click(string button)
    {
        // Live lists only active objects, so a Buttons on an inactive object, such as the hidden
        // win menu, cannot be clicked. When several are live, the first in object order wins.
        var buttons = Engine.Live<Buttons>().FirstOrDefault();
        // The word must match a public method name exactly, case included. The method is invoked
        // with no arguments.
        var method = typeof(Buttons).GetMethod(button);
        if (buttons == null || method == null)
            return false;
        method.Invoke(buttons, null);
        return true;
    }

    /// <summary>
    /// Unlike Live, this searches inactive objects too and returns the first with that name. Names
    /// such as "hitbox" or "groundCheck" repeat, so only the first of those is found.
    /// </summary>
    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name);

    static GameObject Make(string name, float x, float y, Transform parent = null)
    {
        var g = new GameObject(name);
        // The parent is set before localPosition, so x and y are relative to the parent. A hitbox
        // at (1, 0) under the player at (0, 0.5) sits at world (1, 0.5).
        g.transform.parent = parent;
        g.transform.localPosition = new Vector3(x, y, 0);
        return g;
    }

    static Collider2D Box(GameObject g, float width, float height, bool trigger = false)
    {
        var box = g.AddComponent<Collider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>
    /// A Dynamic body falls under gravity and is stopped by solid colliders. A Kinematic one moves
    /// only by its velocity and passes through everything.
    /// </summary>
    static void Body(GameObject g, RigidbodyType2D type = RigidbodyType2D.Dynamic) => g.AddComponent<Rigidbody2D>().bodyType = type;

    // Every state lasts the plain clip length; the attack state calls HitEnabled, then HitDisabled.
    static void Animated(GameObject g, Collider2D attackRadius = null, AudioSource soundAttack = null)
    {
        var animator = g.AddComponent<Animator>();
        // Trigger names map to states. Only Attack carries events, so Hurt and Open just run their
        // clip and go back to Idle.
        animator.triggers["isAttack"] = "Attack";
        animator.triggers["isKicked"] = "Hurt";
        animator.triggers["isOpen"] = "Open";
        animator.events["Attack"] = [(0.2f, "HitEnabled"), (0.4f, "HitDisabled")];
        // The chest passes neither argument, so both fields are set to null.
        g.AddComponent<Anim>().Set("attackRadius", attackRadius).Set("soundAttack", soundAttack);
    }

    static Collider2D Hitbox(GameObject parent, AttackRadius.TypeCharacter type)
    {
        // The hitbox is a child one unit ahead of its owner. Children follow the parent's
        // rotation, so turning the owner to face left moves the hitbox to its other side.
        var hitbox = Make("hitbox", 1, 0, parent.transform);
        hitbox.AddComponent<AttackRadius>().typeCharacter = type;
        return Box(hitbox, 1.6f, 1, true);
    }

    static void Level()
    {
        // Centred at 70 and 160 wide, the ground spans x from −10 to 150 with its top at y 0.
        // Every one-unit box placed at y 0.5 therefore starts resting on it.
        var ground = Make("ground", 70, -0.5f);
        ground.layer = Ground;
        Box(ground, 160, 1);
        // Each wall is 10 tall, centred at y 5, so it spans y 0 to 10. Walls are on the Wall
        // layer, which only the enemies' whatIsWall mask includes.
        foreach (float x in new[] { -5f, 150f })
        {
            var wall = Make("wall", x, 5);
            wall.layer = Wall;
            Box(wall, 1, 10);
        }

        var player = Make("player", 0, 0.5f);
        Body(player);
        Box(player, 1, 1);
        Animated(player, Hitbox(player, AttackRadius.TypeCharacter.player), player.AddComponent<AudioSource>());
        // Set finds private fields by name. A misspelt or missing field makes GetField give null,
        // and the call then throws.
        var controller = player.AddComponent<PlayerController>().Set("moveInput", move).Set("jumpInput", jump)
            .Set("groundCheck", Make("groundCheck", 0, -0.5f, player.transform).transform)
            .Set("radiusGroundCheck", new Vector2(0.8f, 0.1f)).Set("whatIsGround", (LayerMask)(1 << Ground));
        // The camera starts on the player and is given the player's transform to follow.
        Make("camera", 0, 0.5f).AddComponent<FollowCamera>().Set("target", player.transform);

        var winMenu = Make("win menu", 0, 0);
        winMenu.AddComponent<Buttons>();
        // The win menu starts inactive, so its Buttons is neither clickable nor stepped until
        // something shows it.
        winMenu.SetActive(false);
        var gm = Make("game manager", 0, 0).AddComponent<GameManager>();
        // healthBar is assigned directly, while the other references go through Set, which also
        // reaches private fields.
        gm.healthBar = Make("health bar", 0, 0).AddComponent<Slider>();
        gm.Set("strUpIcon", Make("str up", 0, 0).AddComponent<Image>()).Set("strLowerIcon", Make("str down", 0, 0).AddComponent<Image>())
            .Set("dexUpIcon", Make("dex up", 0, 0).AddComponent<Image>()).Set("dexLowerIcon", Make("dex down", 0, 0).AddComponent<Image>())
            .Set("rabbitsCountText", Make("rabbits", 0, 0).AddComponent<TMP_Text>()).Set("winMenu", winMenu);

        var zone = Make("hint zone", 0, 1.5f);
        Box(zone, 4, 3, true);
        // The hint object is not a child of the zone; it is only handed to Helpers as a reference.
        zone.AddComponent<Helpers>().Set("helper", Make("hint", 0, 3));

        // The three potion prefabs are inactive, so they neither run nor show until Instantiate
        // clones them active. Each has a solid 0.4 box and a 1×1 trigger, and its name comes from
        // the enum value, such as "health potion".
        var potions = new[] { Potion.PotionType.health, Potion.PotionType.str, Potion.PotionType.speedAttack }.Select(type =>
        {
            var potion = Make(type + " potion", 0, 0);
            Body(potion);
            Box(potion, 0.4f, 0.4f);
            Box(potion, 1, 1, true);
            potion.AddComponent<Potion>().potionType = type;
            potion.SetActive(false);
            return potion;
        }).ToArray();
        var chest = Make("chest", 8, 1);
        // The chest has a trigger but no body. Trigger messages need a Dynamic body on one side,
        // so it reacts to Dynamic bodies such as the player.
        Box(chest, 2, 2, true);
        Animated(chest);
        chest.AddComponent<Chest>().Set("prefabPotions", potions).Set("chestText", Make("chest prompt", 0, 0).AddComponent<TMP_Text>())
            .Set("spawner", Make("spawner", 1.5f, 0.5f, chest.transform).transform);

        var trap = Make("trap", 18, 0.5f);
        Box(trap, 1, 1, true);
        // The rocks hang at x 21 and 24 on Kinematic bodies, unaffected by gravity, until the trap
        // hands them their fall.
        trap.AddComponent<ActivatorTrap>().Set("damageObject", new[] { 21f, 24f }.Select(x =>
        {
            var rock = Make("rock", x, 5.5f);
            Body(rock, RigidbodyType2D.Kinematic);
            Box(rock, 0.8f, 0.8f);
            Box(rock, 1, 1, true);
            return rock.AddComponent<DamageObject>();
        }).ToArray());

        var fish = Make("fish", 0, 0);
        // The fish prefab is inactive and Kinematic, so it stays out of the loop until it is
        // cloned.
        Body(fish, RigidbodyType2D.Kinematic);
        fish.SetActive(false);
        Make("fish spawner", 28, 0.5f).AddComponent<FishSpawner>().Set("fishPrefab", fish);

        for (int i = 0; i < 7; i++)
        {
            // The enemies stand at x 40 + 15i, that is 40, 55 and so on up to 130, all inside the
            // walls.
            var enemy = Make("enemy " + (i + 1), 40 + 15 * i, 0.5f);
            Body(enemy);
            Box(enemy, 1, 1);
            // Each enemy gets two AudioSources: this first one for taking damage and a second one
            // for the attack sound. GetComponent<AudioSource> on an enemy returns this first one.
            var soundTakeDamage = enemy.AddComponent<AudioSource>();
            Animated(enemy, Hitbox(enemy, AttackRadius.TypeCharacter.enemy), enemy.AddComponent<AudioSource>());
            enemy.AddComponent<EnemyController>().Set("groundCheck", Make("groundCheck", 0.7f, -0.5f, enemy.transform).transform)
                .Set("radiusCheck", 0.2f).Set("whatIsGround", (LayerMask)(1 << Ground)).Set("whatIsWall", (LayerMask)(1 << Wall))
                .Set("player", controller).Set("soundTakeDamage", soundTakeDamage);
        }
    }

    // What the screen would show, in plain lines.
    public static string Screen()
    {
        var screen = new StringBuilder($"time {Time.time:0.00}\n");
        // Only active objects with a body or an animator get a line. Facing follows the sign of
        // transform.right.x.
        foreach (var g in Engine.objects.Where(g => g.activeInHierarchy))
        {
            var animator = g.GetComponent<Animator>();
            if (g.GetComponent<Rigidbody2D>() == null && animator == null)
                continue;
            var p = g.transform.position;
            screen.Append($"{g.name} ({p.x:0.00}, {p.y:0.00}) facing {(g.transform.right.x < 0 ? "left" : "right")}");
            if (animator != null)
                screen.Append($" {animator.state}").AppendJoin("", animator.parameters.Select(kv =>
                    kv.Value is int number ? $" {kv.Key} {number}" : kv.Value is true ? " " + kv.Key : ""));
            screen.AppendLine();
        }
        // The camera has neither a body nor an animator, so it gets its own line.
        if (Find("camera") is { } camera)
            screen.AppendLine($"camera ({camera.transform.position.x:0.00}, {camera.transform.position.y:0.00})");
        foreach (var slider in Engine.Live<Slider>())
            screen.AppendLine($"{slider.gameObject.name} {slider.value:0.00}");
        var icons = Engine.Live<Image>();
        // The icons line appears only when some Image is live, and it names just the enabled ones.
        // A disabled icon drops out, and an empty list still prints "icons: ".
        if (icons.Count > 0)
            screen.AppendLine("icons: " + string.Join(", ", icons.Where(i => i.enabled).Select(i => i.gameObject.name)));
        foreach (var text in Engine.Live<TMP_Text>())
            screen.AppendLine($"{text.gameObject.name}: {text.text}");
        foreach (var name in new[] { "menu", "hint", "win menu" })
            if (Find(name) is { } shown)
                screen.AppendLine($"{name} {(shown.activeSelf ? "shown" : "hidden")}");
        return screen.Append($"cursor {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}; time scale {Time.timeScale}").ToString();
    }
}
