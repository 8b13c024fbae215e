VAR playerGoose = 0
# What a lovely morning in the village.
# I should have a look around.
-> DONE

=== global ===
= no
# That won't work.

=== Fox ===
= look
{IsInInventory("Key"): # A sleeping fox. Maybe it wants my key.}
# A fox, fast asleep.
= use
~ WalkTo("Fox")
# Psst, fox!
Fox # Zzz...
= talk
Fox # What do you want?
* Who are you? -> Fox.who
* Let's fight! -> Fox.fight
* Nothing. -> Fox.bye
= who
Fox # I am the fox of this village.
-> DONE
= fight
~ Cutscene("Brawl")
Fox # Have at you!
= bye
Fox # Then let me sleep.
~ GoToState("Fox", "Special")
= item_Key
# Here, a key for you.
~ Drop("Key")
Fox # Thank you kindly.

=== Scarecrow ===
= look
~ LookAt("Scarecrow")
# A scarecrow in a straw hat.
= talk
~ TurnTo("Left")
# Hello? Nobody answers.

=== Key ===
= look
# A rusty key.
= use
~ PickUp("Key")
~ Hide("Key")
~ PlaySound("thud")
# Got it.

=== Rock ===
= look
# A heavy rock.
= talk
~ Show("Key")
# Was there a key under it?

=== Apple ===
= inventory
{HasTurnedInto("goose"): -> Apple.back}
~ TurnInto("goose")
~ playerGoose = 1
# Honk! One bite and I am a goose.
= back
~ TurnInto("human")
~ playerGoose = 0
# Another bite and I am myself again.
= item_Key
# The key won't peel the apple.

=== Gate ===
= use
~ Teleport("Forest", "FromVillage")

=== Owl ===
= init
Owl # Who goes there?
= look
~ Wait(4)
# An owl. Let me wait and see.
# It blinks.
= talk
~ PlayDialog("owl")
Owl # Hoo!

=== Path ===
= use
~ Teleport("Village", "FromForest")
