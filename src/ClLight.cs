using UnityEngine;

public class ClLight : ClEquipable
{

}
