/*
 * Holds the player's shared stats as a singleton: health, attack speed and damage range, which
 * attack and potion code read. Damage and potion calls change these stats, clamp each one to its
 * range, update the health bar as a fraction of maxHealth, and switch the up or down icons for
 * strength and dexterity. It also counts the rabbits left and, when the last one is released,
 * shows the win menu, frees the cursor and freezes time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first GameManager to wake; any later one destroys its own object.
    /// </summary>
    public static GameManager instance;
    public float maxHealth = 15f;
    public float speedAttack = 1f;
    public float minDamage = 1f;
    public float maxDamage = 3f;
    public Slider healthBar;
    public float currentHealth;
    [SerializeField] private Image strUpIcon;
    [SerializeField] private Image strLowerIcon;
    [SerializeField] private Image dexUpIcon;
    [SerializeField] private Image dexLowerIcon;
    [SerializeField] private TMP_Text rabbitsCountText;
    [SerializeField] private GameObject winMenu;
    /// <summary>
    /// Enemy deaths needed to win; the seventh ReleaseRabbit call shows the win menu.
    /// </summary>
    private int rabbitCount = 7;
    
    
    
    void Awake()
    {
        if (instance == null) 
        {
            instance = this;
        }
        else 
        { 
            // Destroy takes effect later, so a duplicate still runs the rest of Awake this frame.
            Destroy(gameObject);
        }

        currentHealth = maxHealth;
        // The bar shows health as a fraction of maxHealth, for example 15/15 gives 1.
        healthBar.value = currentHealth / maxHealth;
        DisabledDexIcon();
        DisabledStrIcon();
    }

    void Start()
    {
        rabbitsCountText.text = rabbitCount.ToString();
    }

    public void ReleaseRabbit()
    {
        rabbitCount--;
        rabbitsCountText.text = rabbitCount.ToString();

        // The <= check also catches calls made after the count has already reached zero.
        if (rabbitCount <= 0)
        {
            winMenu.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Time.timeScale = 0f;
        }
    }

    private void DisabledStrIcon()
    {
        strUpIcon.enabled = false;
        strLowerIcon.enabled = false;
    }
    private void DisabledDexIcon()
    {
        dexUpIcon.enabled = false;
        dexLowerIcon.enabled = false;
    }

    public void TakeDamageFromEnemy(float takeDamage)
    {
        // Range(1, 1500) gives 1 to 1499: about a third of hits lower attack speed, a third lower
        // strength, the rest hurt health; a stat already at its floor lets the hit go on to the next.
        int random = Random.Range(1, 1500);
        if (random < 500 && speedAttack > 0.5f)
        {
            speedAttack -= 0.1f;
            // Each such hit lowers speed by 0.1 down to 0.5, so 1.0 becomes 0.9, and anything
            // below 1 lights the lowered icon.
            speedAttack = Mathf.Max(speedAttack, 0.5f);
            if (speedAttack < 1)
            {
                DisabledDexIcon();
                dexLowerIcon.enabled = true;
            }
        }
        else if (random < 1000 && minDamage > 0.4f)
        {
            // Minimum damage drops by 0.1 with a floor of 0.4, and maximum damage drops by 0.4
            // with a floor of 1, so 1 and 3 become 0.9 and 2.6.
            minDamage -= 0.1f;
            minDamage = Mathf.Max(minDamage, 0.4f);
            maxDamage -= 0.4f;
            maxDamage = Mathf.Max(maxDamage, 1f);
            if(minDamage < 1)
            {
                DisabledStrIcon();
                strLowerIcon.enabled = true;
            }
        }
        else
        {
            currentHealth -= takeDamage;
            currentHealth = Mathf.Max(currentHealth, 0);
            healthBar.value = currentHealth / maxHealth;
        }
        
    }

    /// <summary>
    /// Applies damage straight to health with no stat roll; PlayerController uses it for hits not
    /// flagged as from an enemy.
    /// </summary>
    public void TakeDamage(float takeDamage)
    {
        currentHealth -= takeDamage;
        currentHealth = Mathf.Max(currentHealth, 0);
        healthBar.value = currentHealth / maxHealth;
    }

    public void Heal()
    {
        // Healing past maxHealth raises maxHealth by the excess, up to 18, so health ends full: at
        // 14/15 a heal of 4 gives an excess of 3, a maximum of 18 and health of 18.
        float heal = Random.Range(3f, 5f);
        
        if ((heal + currentHealth) > maxHealth)
        {
            float overHeal = heal + currentHealth - maxHealth;
            maxHealth += overHeal;
            maxHealth = Mathf.Min(maxHealth, 18);
        }
        
        currentHealth += heal;
        currentHealth = Mathf.Min(currentHealth, maxHealth);
        healthBar.value = currentHealth / maxHealth;
    }

    public void AddStr()
    {
        // Maximum damage grows by four times the minimum's gain: +0.3 turns 1 and 3 into 1.3 and
        // 4.2, which is capped at 4.
        float addStr = Random.Range(0.2f, 0.4f);
        minDamage += addStr;
        minDamage = Mathf.Min(minDamage, 1.5f);
        maxDamage += addStr * 4;
        maxDamage = Mathf.Min(maxDamage, 4);

        if (minDamage > 1)
        {
            DisabledStrIcon();
            strUpIcon.enabled = true;
        }
    }

    public void AddDex()
    {
        float addDex = Random.Range(0.2f, 0.4f);
        speedAttack += addDex;
        speedAttack = Mathf.Min(speedAttack, 1.2f);
        
        // The raised icon shows only when speed is above the base of 1.0.
        if (speedAttack > 1)
        {
            DisabledDexIcon();
            dexUpIcon.enabled = true;
        }
    }
}
