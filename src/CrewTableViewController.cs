/*
 * Adds nothing to JALRATOTableViewController and uses its behaviour unchanged.
 */
using UnityEngine;

public class CrewTableViewController : JALRATOTableViewController
{
}
