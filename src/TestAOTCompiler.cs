/*
 * Awake fills a Guid list, adding the second new Guid only if the list lacks it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using BellaRo;

public class TestAOTCompiler : MonoBehaviour {
	List<Guid> teams;
	void Awake () {
		teams = new List<Guid>();
		
		Guid g1 = Guid.NewGuid();
		teams.Add(g1);
		
		Guid g2 = Guid.NewGuid();
		if (!teams.Contains(g2)) {
			teams.Add(g2);
		}
	}
}
