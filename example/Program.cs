// Loads a small mod scene the way the host does: the host hooks create the linked scripts, the
// mod build step stores them in link components, and the scene's LinkAnchorV2 brings them back.
using System;
using UMod.Shared;
using UMod.Shared.Linker;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part: resolve a type's assembly and create the instance a link asks for.
TypeReference.onLinkAssembly = type => type.Assembly;
TypeReference.onLinkRequest = (identity, reference) =>
{
    Type type = reference.ReferenceType;
    if (typeof(Component).IsAssignableFrom(type))
        return reference.Target.AddComponent(type);
    if (typeof(ScriptableObject).IsAssignableFrom(type))
        return ScriptableObject.CreateInstance(type);
    return Activator.CreateInstance(type);
};

// The mod build step: two ships, the first with the second as its wingman.
var scene = SceneManager.CreateScene("ModScene");
var anchor = new GameObject("LinkAnchor").AddComponent<LinkAnchorV2>();
SceneManager.MoveGameObjectToScene(anchor.gameObject, scene);

Spaceship CreateShip(string name)
{
    var go = new GameObject(name);
    SceneManager.MoveGameObjectToScene(go, scene);
    go.AddComponent<ModObjectIdentity>().ModIdentity = new ModIdentity("ExampleMod");
    return go.AddComponent<Spaceship>();
}

var leader = CreateShip("Leader");
var wingman = CreateShip("Wingman");
leader.pilot = "Ada";
leader.health = 80;
leader.grid = new Vector2Int(3, 4);
leader.wingman = wingman;
wingman.pilot = "Grace";

foreach (var ship in new[] { leader, wingman })
{
    var go = ship.gameObject;
    var link = LinkBehaviourV2.CreateLink(ship, true);
    link.Serialize(ship);
    LinkBehaviourCacheV2.GetCacheForObject(go).RegisterComponentLink(link, ship);
    ModLinkerV2.DestroyModComponent(ship, false);
    anchor.RegisterNode(new LinkAnchorNodeV2 { gameObject = go, initialEnabledState = true });
    go.SetActive(false);
}

// Loading the scene: the engine wakes the anchor.
anchor.Awake();

foreach (var name in new[] { "Leader", "Wingman" })
{
    var ship = GameObject.Find(name).GetComponent<Spaceship>();
    Console.WriteLine($"{name}: pilot={ship.pilot} health={ship.health} grid=({ship.grid.x}, {ship.grid.y}) " +
        $"wingman={(ship.wingman == null ? "none" : ship.wingman.pilot)}");
}

/// <summary>
/// A mod script.
/// </summary>
public class Spaceship : MonoBehaviour
{
    public string pilot;
    public int health = 100;
    public Vector2Int grid;
    public Spaceship wingman;
}
