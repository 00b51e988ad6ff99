/*
 * Drives the game end to end through a scene harness: each test loads the first scene, clicks
 * Start and waits a few frames, then feeds input by setting the move action's value or by passing
 * a control to Scenes.Frames. It then asserts on the GameManager singleton, the player's
 * Rigidbody2D and named scene objects. The constructor runs before every test, so each one starts
 * from a newly started level. Run, Place, Get and Potions wrap the common steps, and Run always
 * sets the move value back to zero so later frames see no input.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The scenes share static state: the game manager, time and the input devices.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    readonly GameManager gm;
    readonly GameObject player;
    /// <summary>
    /// Both are properties, so every read looks up the player's current body and position rather
    /// than a value taken in the constructor.
    /// </summary>
    Rigidbody2D body => player.GetComponent<Rigidbody2D>();
    float x => player.transform.position.x;

    // Each test starts afresh from the menu and its Start button, as the game does.
    public GameTests()
    {
        // One frame lets the menu come up before its Start button is clicked, and two more let the
        // level load before GameManager.instance and the player are looked up.
        Scenes.Register();
        SceneManager.LoadScene(0);
        Scenes.Frames(1);
        Scenes.Click("ButtonStart");
        Scenes.Frames(2);
        gm = GameManager.instance;
        player = Scenes.Find("player");
    }

    /// <summary>
    /// direction is the horizontal input, +1 for right and -1 for left, and it is held for the
    /// given number of frames.
    /// </summary>
    static void Run(int direction, int frames)
    {
        Scenes.move.action.value = new Vector2(direction, 0);
        Scenes.Frames(frames);
        Scenes.move.action.value = new Vector2(0, 0);
    }

    /// <summary>
    /// Only x varies; y is pinned at 0.5 and z at 0.
    /// </summary>
    static void Place(GameObject g, float x) => g.transform.position = new Vector3(x, 0.5f, 0);
    static T Get<T>(string name) => Scenes.Find(name).GetComponent<T>();
    /// <summary>
    /// Matches only spawned clones, so template objects named like "str potion" are not counted.
    /// </summary>
    static List<GameObject> Potions() => Engine.objects.Where(g => g.name.EndsWith("potion(Clone)")).ToList();

    [Fact]
    public void StartLoadsTheLevelAndMenuGoesBack()
    {
        Assert.NotNull(player);
        Assert.Null(Scenes.Find("menu"));
        Get<Buttons>("win menu").ButtonMenu();
        Scenes.Frames(2);
        Assert.NotNull(Scenes.Find("menu"));
        Assert.Null(Scenes.Find("player"));
    }

    [Fact]
    public void RunsBothWaysFacingTheWayRunWithTheCameraFollowing()
    {
        Run(1, 20);
        // Worked numbers: 20 frames to the right end at x = 2, which is 0.1 units a frame, and 30
        // frames to the left then end at 2 - 3 = -1.
        Assert.Equal(2, x, 3);
        Assert.True(player.transform.right.x > 0);
        Run(-1, 30);
        Assert.Equal(-1, x, 3);
        Assert.True(player.transform.right.x < 0);
        Assert.Equal(x, Scenes.Find("camera").transform.position.x);
    }

    [Fact]
    public void JumpsOnceMoreInTheAirButNotTwice()
    {
        // The first press gives an upward speed of 8, and a second press five frames later resets
        // it to 8. A third press only shows the speed still falling below 7, so no third jump
        // occurred.
        Scenes.Frames(1, Scenes.jump.action);
        Assert.Equal(8, body.linearVelocity.y);
        Scenes.Frames(5);
        Scenes.Frames(1, Scenes.jump.action);
        Assert.Equal(8, body.linearVelocity.y);
        Scenes.Frames(5);
        Scenes.Frames(1, Scenes.jump.action);
        Assert.True(body.linearVelocity.y < 7);
    }

    [Fact]
    public void DashesTheWayFacedThenCoolsDownAndEnemyHitsMissMeanwhile()
    {
        // One frame of leftward input turns the player to face left before the dash, which must
        // then go to -10 on x.
        Run(-1, 1);
        Place(player, 20);
        Scenes.Frames(1, Keyboard.current.leftShiftKey);
        Scenes.Frames(2);
        Assert.Equal(-10, body.linearVelocity.x, 3);
        // A hit taken mid-dash changes neither the dash speed nor health, attack speed or minimum
        // damage from their starting values of 15, 1 and 1.
        player.GetComponent<PlayerController>().TakeDamage(2, true);
        Scenes.Frames(1);
        Assert.Equal(-10, body.linearVelocity.x, 3);
        Assert.Equal((15f, 1f, 1f), (gm.currentHealth, gm.speedAttack, gm.minDamage));
        // After the 50-frame wait, a right-button press must leave the player at rest.
        Scenes.Frames(50);
        Scenes.Frames(1, Mouse.current.rightButton);
        Scenes.Frames(2);
        Assert.Equal(0, body.linearVelocity.x);
    }

    [Fact]
    public void HoldingTheButtonSwingsTheComboAtAttackSpeedAndHurtsAnEnemy()
    {
        var animator = player.GetComponent<Animator>();
        var enemy = Scenes.Find("enemy 1");
        Place(enemy, 1.5f);
        // With attack speed set to 0.5, the check inside Hold requires the animator to play at
        // that same speed whenever it is in the Attack state.
        gm.speedAttack = 0.5f;
        Scenes.Frames(60);
        var combo = new List<object>();
        bool hurt = false;
        void Hold(int frames)
        {
            Mouse.current.leftButton.Press();
            for (int i = 0; i < frames; i++)
            {
                Engine.Step();
                hurt |= enemy.GetComponent<Animator>().state == "Hurt";
                Assert.True(animator.state != "Attack" || animator.speed == 0.5f);
                // A value is recorded only when it differs from the last one recorded. Holding for
                // 130 frames must therefore yield 1, 2, 3, and after a 100-frame pause a fresh
                // hold starts again at 1.
                if (animator.parameters.GetValueOrDefault("numAttack") is { } n && !n.Equals(combo.LastOrDefault()))
                    combo.Add(n);
            }
            Mouse.current.leftButton.Release();
        }
        Hold(130);
        Scenes.Frames(100);
        Hold(5);
        Assert.Equal([1, 2, 3, 1], combo);
        Assert.True(hurt);
    }

    [Fact]
    public void AnEnemyWaitsChasesStopsNearStrikesAndTurnsAtAWall()
    {
        var enemy = Scenes.Find("enemy 1");
        Place(player, 33);
        // At x = 33 the enemy must stay at 40, while at 34 it must turn left and close to between
        // 1.9 and 2 units from the player.
        Scenes.Frames(30);
        Assert.Equal(40, enemy.transform.position.x);
        Place(player, 34);
        Scenes.Frames(70);
        Assert.True(enemy.transform.right.x < 0);
        Assert.InRange(enemy.transform.position.x - x, 1.9f, 2);
        Scenes.Frames(120);
        // Any one of the three stats may drop, because a hit lowers only one of them.
        Assert.True(gm.currentHealth < 15 || gm.speedAttack < 1 || gm.minDamage < 1);

        var last = Scenes.Find("enemy 7");
        // Placed at 148.9, the last enemy must face left within a single frame.
        Place(last, 148.9f);
        Scenes.Frames(1);
        Assert.True(last.transform.right.x < 0);
    }

    [Fact]
    public void AnEnemyTakesHalfDamageWhileStrikingAndFreesARabbitAtZero()
    {
        var enemy = Get<EnemyController>("enemy 1");
        Place(player, 35);
        // Steps for at most 200 frames until the enemy is in its Attack state, so the 20 damage
        // lands while it strikes.
        for (int i = 0; i < 200 && enemy.GetComponent<Animator>().state != "Attack"; i++)
            Engine.Step();
        enemy.TakeDamage(20);
        // The rabbit counter stays at 7 after the halved hit, and a further 5 after the strike
        // takes it down to 6.
        Assert.Equal("7", Get<TMP_Text>("rabbits").text);
        Scenes.Frames(40);
        enemy.TakeDamage(5);
        Assert.Equal("6", Get<TMP_Text>("rabbits").text);
    }

    [Fact]
    public void HitsLowerOneStatOrHealthAndKnockThePlayerBack()
    {
        var controller = player.GetComponent<PlayerController>();
        for (int i = 0; i < 5; i++)
        {
            var before = (gm.speedAttack, gm.minDamage, gm.currentHealth);
            controller.TakeDamage(1, true);
            // Each hit must lower exactly one of the three values; Count tallies how many of the
            // comparisons are true.
            Assert.Equal(1, new[] { gm.speedAttack < before.speedAttack, gm.minDamage < before.minDamage, gm.currentHealth < before.currentHealth }.Count(c => c));
            Scenes.Frames(1);
            // The player faces right here, so a negative x speed means the knockback pushes away
            // from the facing direction.
            Assert.True(body.linearVelocity.x < 0);
            Scenes.Frames(20);
        }
        Assert.Equal(gm.speedAttack < 1, Get<Image>("dex down").enabled);
        Assert.Equal(gm.minDamage < 1, Get<Image>("str down").enabled);
        // The bar shows health as a fraction of the maximum.
        Assert.Equal(gm.currentHealth / gm.maxHealth, Get<Slider>("health bar").value);
        // Turning left first and passing false makes the hit cost exactly 2 health, with the
        // knockback now pushing right.
        Run(-1, 1);
        float health = gm.currentHealth;
        controller.TakeDamage(2, false);
        Scenes.Frames(1);
        Assert.Equal(health - 2, gm.currentHealth);
        Assert.True(body.linearVelocity.x > 0);
    }

    [Fact]
    public void TheSeventhRabbitWinsAndStartPlaysAgain()
    {
        // The cursor is locked and hidden while the level is played.
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        for (int i = 0; i < 6; i++)
            gm.ReleaseRabbit();
        Assert.False(Scenes.Find("win menu").activeSelf);
        gm.ReleaseRabbit();
        Assert.True(Scenes.Find("win menu").activeSelf);
        // The seventh release shows the win menu, frees the cursor and sets time scale to 0.
        Assert.Equal((CursorLockMode.None, true, 0f), (Cursor.lockState, Cursor.visible, Time.timeScale));
        Scenes.Click("ButtonMenu");
        Scenes.Frames(2);
        Scenes.Click("ButtonStart");
        Scenes.Frames(2);
        // Ten frames at 0.1 units a frame reach x = 1, so after restarting, time runs again.
        Run(1, 10);
        Assert.Equal(1, Scenes.Find("player").transform.position.x, 3);
    }

    [Fact]
    public void TheChestPromptsAndOpensOnceWithEThrowingAPotion()
    {
        var prompt = Get<TMP_Text>("chest prompt");
        // Pressing E away from the chest does nothing; the empty potion list checked later relies
        // on this.
        Scenes.Frames(1, Keyboard.current.eKey);
        Place(player, 8);
        Scenes.Frames(2);
        Assert.Equal("E - Открыть", prompt.text);
        Place(player, 3);
        Scenes.Frames(30);
        Assert.Equal("", prompt.text);
        Assert.Empty(Potions());
        Place(player, 8);
        Scenes.Frames(2);
        Scenes.Frames(1, Keyboard.current.eKey);
        Scenes.Frames(20);
        var potions = Potions();
        // Opening throws one or two potions, and the first moves upward; a second press adds none.
        Assert.InRange(potions.Count, 1, 2);
        Assert.True(potions[0].GetComponent<Rigidbody2D>().linearVelocity.y > 0);
        Scenes.Frames(1, Keyboard.current.eKey);
        Scenes.Frames(30);
        Assert.Equal(potions.Count, Potions().Count);
        Assert.Equal("", prompt.text);
    }

    [Fact]
    public void PotionsWorkWhenPickedUpButNotAtOnceNorAtTheirCap()
    {
        // Clones a template potion at the given x, at height 0.5.
        GameObject Drop(string type, float at) => Object.Instantiate(Scenes.Find(type + " potion"), new Vector3(at, 0.5f, 0), Quaternion.identity);
        var health = Drop("health", 0);
        var str = Drop("str", 3);
        var dex = Drop("speedAttack", 5);
        gm.currentHealth = 10;
        Scenes.Frames(30);
        Run(1, 60);
        // A destroyed Unity object compares as false, so this asserts that both potions were
        // picked up while the player ran right.
        Assert.False(str || dex);
        Assert.True(gm.minDamage > 1 && gm.speedAttack > 1);
        // The health potion dropped where the player stands is not taken at once; it is taken only
        // when the player runs back over it.
        Assert.True(health);
        Run(-1, 60);
        Assert.False(health);
        Assert.True(gm.currentHealth > 10);
        var capped = Drop("speedAttack", 3);
        Scenes.Frames(30);
        Run(1, 60);
        // Attack speed is already raised, so this second potion is left lying.
        Assert.True(capped);
    }

    [Fact]
    public void TheTrapDropsItsRocksOnceAndTheyHurtEvenWhileDashing()
    {
        var rocks = Engine.objects.Where(g => g.name == "rock").Select(g => g.GetComponent<Rigidbody2D>()).ToList();
        Place(player, 18);
        // Standing at 18 turns every rock dynamic.
        Scenes.Frames(2);
        Assert.All(rocks, rb => Assert.Equal(RigidbodyType2D.Dynamic, rb.bodyType));
        Place(player, 21.3f);
        Scenes.Frames(60);
        // Health goes from 15 to 13, and a dash through the rocks still costs at least 2 more.
        Assert.Equal(13, gm.currentHealth);
        Place(player, 18.5f);
        Scenes.Frames(1, Keyboard.current.leftShiftKey);
        Scenes.Frames(30);
        Assert.True(gm.currentHealth <= 11);

        // The rocks are reset to kinematic by hand so that walking out and back in can show the
        // trap does not fire again.
        rocks.ForEach(rb => (rb.bodyType, rb.linearVelocity) = (RigidbodyType2D.Kinematic, new Vector2(0, 0)));
        Place(player, 15);
        Scenes.Frames(2);
        Place(player, 18);
        Scenes.Frames(2);
        Assert.All(rocks, rb => Assert.Equal(RigidbodyType2D.Kinematic, rb.bodyType));
    }

    [Fact]
    public void FishAppearAtTheSpawnerAndGoAMomentAndAHalfLater()
    {
        var fish = Scenes.Find("fish(Clone)");
        // The fish appears at x = 28, still exists after 73 frames and is gone 3 frames later.
        Assert.Equal(28, fish.transform.position.x);
        Scenes.Frames(73);
        Assert.True(fish);
        Scenes.Frames(3);
        Assert.False(fish);
    }

    [Fact]
    public void TheHintShowsOnlyWhileThePlayerIsInItsZone()
    {
        var hint = Scenes.Find("hint");
        Assert.True(hint.activeSelf);
        // Thirty frames right take the player to x = 3, out of the hint's zone, and thirty back
        // bring the player into it again.
        Run(1, 30);
        Assert.False(hint.activeSelf);
        Run(-1, 30);
        Assert.True(hint.activeSelf);
    }

    [Fact]
    public void HealingPastTheMaxRaisesItByTheOverflowUpTo18()
    {
        gm.currentHealth = 5;
        gm.Heal();
        // Healing from 5 gives 8 to 10 without changing the maximum of 15.
        Assert.InRange(gm.currentHealth, 8, 10);
        Assert.Equal(15, gm.maxHealth);
        gm.currentHealth = 14;
        gm.Heal();
        // From 14, the overflow lifts the maximum to 17 or 18 and fills health to it, and a
        // further heal stops at 18 with a full bar.
        Assert.InRange(gm.maxHealth, 17, 18);
        Assert.Equal(gm.maxHealth, gm.currentHealth);
        gm.Heal();
        Assert.Equal((18f, 18f, 1f), (gm.maxHealth, gm.currentHealth, Get<Slider>("health bar").value));
    }

    [Fact]
    public void StrengthAndAttackSpeedRiseToTheirCapsAndShowTheirIcons()
    {
        gm.AddStr();
        // One strength step gives a minimum damage of 1.2 to 1.4 with only the up icon shown;
        // three steps reach 1.5 minimum and 4 maximum damage.
        Assert.InRange(gm.minDamage, 1.2f, 1.4f);
        Assert.Equal((true, false), (Get<Image>("str up").enabled, Get<Image>("str down").enabled));
        gm.AddStr();
        gm.AddStr();
        Assert.Equal((1.5f, 4f), (gm.minDamage, gm.maxDamage));
        gm.AddDex();
        Assert.Equal((1.2f, true), (gm.speedAttack, Get<Image>("dex up").enabled));
    }

    [Fact]
    public void EnemyHitsStopAtTheFloorsAndThenHurtHealth()
    {
        (gm.speedAttack, gm.minDamage, gm.maxDamage) = (0.5f, 0.4f, 1);
        // With all three stats at their floors, each of the ten 1-point hits goes to health: 15 -
        // 10 = 5.
        for (int i = 0; i < 10; i++)
            gm.TakeDamageFromEnemy(1);
        Assert.Equal((0.5f, 0.4f, 1f, 5f), (gm.speedAttack, gm.minDamage, gm.maxDamage, gm.currentHealth));
    }
}
