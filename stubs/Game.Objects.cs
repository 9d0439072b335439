// Stand-in for the game's world objects and items (global namespace): only the members the mod calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Container{ public void CheckAccess(){} }
public class Destructible{ public void Damage(){} }
public class ItemDrop{ public class ItemData{ public class SharedData{} public enum ItemType{None} } }
public class InventoryGui{}
public class MineRock{ public void Damage(){} }
public class MineRock5{ public void Damage(){} public void DamageArea(){} }
public class ObjectDB{}
public class Piece{ public void SetCreator(){} }
public class PrivateArea{ public void HaveLocalAccess(){} }
public class Ship{ public void GetSailForce(){} public void GetWindAngle(){} public void GetWindAngleFactor(){} public void UpdateSail(){} }
