/*
 * Describes crew item stats, loaded from JSON keys prefixed "Crew" after the base Item fields.
 * Each stat method returns base + level × upgrade + rarity × perRarity as an unrounded float. init
 * also derives the thumbnail and full icon names and marks the texture type as Crew.
 * translatedTitle looks up a localized title keyed by the crew id.
 */
using UnityEngine;
using SimpleJSON;

public class Crew : Item
{
    public int crewType { get; private set; }
    public string iconNameFull { get; private set; }
    public float hp { get; private set; }
    public float hpUpgrade { get; private set; }
    public float hpPerRarity { get; private set; }

    public float shield { get; private set; }
    public float shieldUpgrade { get; private set; }
    public float shieldPerRarity { get; private set; }

    public float inititative { get; private set; }
    public float inititativeUpgrade { get; private set; }
    public float inititativePerRarity { get; private set; }

    public float evasion { get; private set; }
    public float evasionUpgrade { get; private set; }
    public float evasionPerRarity { get; private set; }

    public float accuracy { get; private set; }
    public float accuracyUpgrade { get; private set; }
    public float accuracyPerRarity { get; private set; }

    public float critical { get; private set; }
    public float criticalUpgrade { get; private set; }
    public float criticalPerRarity { get; private set; }
    public string dialog { get; private set; }
    public string title { get; private set; }

    public Crew() { }

    /// <summary>
    /// A rarity of 0 falls back to this crew's own rarity. Example: hp 50, hpUpgrade 4, hpPerRarity
    /// 10, level 5 and rarity 3 give 50 + 20 + 30 = 100. Unlike Armor.Hp, the result is not
    /// truncated.
    /// </summary>
    public float Hp(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0f)
        {
            nrarity = this.rarity;
        }

        return this.hp + nlevel * this.hpUpgrade + nrarity * this.hpPerRarity;
    }

    public float Shield(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = this.rarity;
        }

        return shield + nlevel * shieldUpgrade + nrarity * shieldPerRarity;
    }

    /// <summary>
    /// Initiative scales the same way. For example, a base of 10, an upgrade of 0.5 and a perRarity
    /// of 2 at level 4 and rarity 1 give 10 + 2 + 2 = 14.
    /// </summary>
    public float Initiative(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = this.rarity;
        }

        return inititative + nlevel * inititativeUpgrade + nrarity * inititativePerRarity;
    }

    public float Accuracy(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = this.rarity;
        }
        return accuracy + nlevel * accuracyUpgrade + nrarity * accuracyPerRarity;
    }

    public float Critical(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }

        return critical + nlevel * criticalUpgrade + nrarity * criticalPerRarity;
    }

    /// <summary>
    /// Evasion here scales with level as well as rarity, unlike Engine.Evasion, which adds only the
    /// rarity term.
    /// </summary>
    public float Evasion(float nlevel = 1f, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = rarity;
        }
        return evasion + nlevel * evasionUpgrade + nrarity * evasionPerRarity;
    }

    public void init(SimpleJSON.JSONNode json)
    {
        // Runs first, so the icon names below read iconName after base.init has run. For example,
        // iconName "c01" gives "Thumb/c01" and "full_c01".
        base.init(json);

        iconNameThumb = "Thumb/"+iconName;
        iconNameFull = "full_"+iconName;
        // Set unconditionally, whatever the JSON holds.
        textureType = Utils.TextureType.Crew;

        // Dialog and title are cast straight from the node. Missing keys leave them unset, which
        // is null on a fresh instance.
        if (json["Dialog"] != null)
        {
            dialog = (string)json["Dialog"];
        }

        if (json["CrewTitle"] != null)
        {
            title = (string)json["CrewTitle"];
        }

        if (json["CrewType"] != null)
        {
            crewType = json["CrewType"].AsInt;
        }

        // The stat keys carry a Crew prefix, so plain keys such as Hp in the same node do not feed
        // these fields.
        if (json["CrewHp"] != null)
        {
            hp = json["CrewHp"].AsFloat;
        }
        if (json["CrewHpUpgrade"] != null)
        {
            hpUpgrade = json["CrewHpUpgrade"].AsFloat;
        }
        if (json["CrewHpPerRarity"] != null)
        {
            hpPerRarity = json["CrewHpPerRarity"].AsFloat;
        }

        if (json["CrewShield"] != null)
        {
            shield = json["CrewShield"].AsFloat;
        }
        if (json["CrewShieldUpgrade"] != null)
        {
            shieldUpgrade = json["CrewShieldUpgrade"].AsFloat;
        }
        if (json["CrewShieldPerRarity"] != null)
        {
            shieldPerRarity = json["CrewShieldPerRarity"].AsFloat;
        }

        if (json["CrewInitiative"] != null)
        {
            inititative = json["CrewInitiative"].AsFloat;
        }
        if (json["CrewInitiativeUpgrade"] != null)
        {
            inititativeUpgrade = json["CrewInitiativeUpgrade"].AsFloat;
        }
        if (json["CrewInitiativePerRarity"] != null)
        {
            inititativePerRarity = json["CrewInitiativePerRarity"].AsFloat;
        }

        if (json["CrewEvasion"] != null)
        {
            evasion = json["CrewEvasion"].AsFloat;
        }
        if (json["CrewEvasionUpgrade"] != null)
        {
            evasionUpgrade = json["CrewEvasionUpgrade"].AsFloat;
        }
        if (json["CrewEvasionPerRarity"] != null)
        {
            evasionPerRarity = json["CrewEvasionPerRarity"].AsFloat;
        }

        if (json["CrewAccuracy"] != null)
        {
            accuracy = json["CrewAccuracy"].AsFloat;
        }
        if (json["CrewAccuracyUpgrade"] != null)
        {
            accuracyUpgrade = json["CrewAccuracyUpgrade"].AsFloat;
        }
        if (json["CrewAccuracyPerRarity"] != null)
        {
            accuracyPerRarity = json["CrewAccuracyPerRarity"].AsFloat;
        }

        if (json["CrewCritical"] != null)
        {
            critical = json["CrewCritical"].AsFloat;
        }
        if (json["CrewCriticalUpgrade"] != null)
        {
            criticalUpgrade = json["CrewCriticalUpgrade"].AsFloat;
        }
        if (json["CrewCriticalPerRarity"] != null)
        {
            criticalPerRarity = json["CrewCriticalPerRarity"].AsFloat;
        }
    }

    /// <summary>
    /// Builds the key "CREW" + id + "_TITLE" (id 12 gives "CREW12_TITLE") inside the document named
    /// after the class via typeof. It passes the stored title as the third argument to
    /// Language.Get. The stored title is returned directly only when the condition fails.
    /// </summary>
    public string translatedTitle()
    {
        string retVal = this.title;
        string document = typeof(Crew).Name; //DocumentToLocalize
        string localId = "CREW" + this.id + "_TITLE";
        if (localId != string.Empty && document != string.Empty)
        {
            retVal = LocalizationPackage.Language.Get(localId, document, title);
        }
        return retVal;
    }
}
