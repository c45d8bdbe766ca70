"""Stand-in for the iPhone (there is no device here): the service com.apple.mobilesync.

Serves what MobileSyncService / MobileSyncSession and the sync tasks of contacts, bookmarks, notes and
calendars send, on top of the DeviceLink version exchange (device offers 100.0, the host answers
DLVersionsOk, the device reports DLMessageDeviceReady):

  ["SDMessageSyncDataClassWithDevice", class, anchor, anchor, 106, "___EmptyParameterString___"]
      -> ["SDMessageSyncDataClassWithComputer", class, "SDSyncTypeSlow", device anchor]
         (a class the stand-in does not sync: ["SDMessageRefuseToSyncDataClassWithComputer", class, reason])
  ["SDMessageGetAllRecordsFromDevice", class]
      -> ["SDMessageProcessChanges", class, {record id: record}, True, {}]   (every record, one batch)
  ["SDMessageAcknowledgeChangesFromDevice", class]
      -> ["SDMessageDeviceReadyToReceiveChanges", class]
  ["SDMessageProcessChanges", class, {record id: record or ""}, is last, link dict or placeholder]
      -> ["SDMessageRemapRecordIdentifiers", class, {host id: device id} or "___EmptyParameterString___"]
  ["SDMessageClearAllRecordsOnDevice", class, "___EmptyParameterString___"]
      -> ["SDMessageDeviceWillClearAllRecords", class]
  ["SDMessageFinishSessionOnDevice", class] -> ["SDMessageDeviceFinishedSession", class]
  ["SDMessageCancelSession", class, reason]  (no answer; the session ends)
  ["DLMessageDisconnect", ...]               (the connection ends)

The records of a data class are <device>/sync/<class>.plist (record id -> record dictionary whose
"com.apple.syncservices.RecordEntityName" names the entity; make-sample-device copies the samples).
What the host sends is kept there: a dictionary adds or replaces the record, "" deletes it. A record
id the device does not hold is a new record: it gets the next free device id of the same shape (the
last number of the id counted up, e.g. "Group/3", "Note/4", "3/1/2"; a calendars record named by a GUID gets
its entity's shape, "1/n" calendar, "2/n" event, "3/n" alarm, "4/n" recurrence; a property's owner part, and
owner lists such as "contact" or "members", follow the ids remapped earlier in the session) and the
pair is reported in SDMessageRemapRecordIdentifiers. A contacts record named by a GUID gets its entity's
shape too: a contact a plain number, a group "Group/n", a property "<property number>/<contact id>/n"
(3 phone, 4 e-mail, 5 address, 12 date, 13 IM, 22 URL, 23 related name, 46 social profile), as the
phone's address book numbers them. A deleted contact takes its properties and group memberships along.
A new group without a name is refused: its id is remapped to "-1" and nothing is kept.
"""
import os
import plistlib
import re

import standin

VERSION_MAJOR = 100
VERSION_MINOR = 0
EMPTY = "___EmptyParameterString___"
ENTITY = "com.apple.syncservices.RecordEntityName"
DATA_CLASSES = ("com.apple.Contacts", "com.apple.Bookmarks", "com.apple.Notes", "com.apple.Calendars")
# Fields holding lists of record ids (owners, parents, members) that follow remapped ids.
LINK_FIELDS = ("contact", "members", "parent", "calendar", "owner")
# Calendars ids are "<entity number>/<n>": a new record the host names otherwise (a GUID) gets an id
# of its entity's shape.
ID_SHAPES = {"com.apple.calendars.Calendar": "1/0", "com.apple.calendars.Event": "2/0",
             "com.apple.calendars.DisplayAlarm": "3/0", "com.apple.calendars.AudioAlarm": "3/0",
             "com.apple.calendars.Recurrence": "4/0"}


# The property number in a contacts property id ("3/1/0" is phone number 0 of contact 1).
CONTACT_PROPERTIES = {"Phone Number": 3, "Email Address": 4, "Street Address": 5, "Date": 12, "IM": 13,
                      "URL": 22, "Related Name": 23, "Social Profile": 46}


def contact_shape(record):
    """The id shape of a new contacts record by its entity (see new_id); None for other entities."""
    entity = record.get(ENTITY, "")
    kind = entity[len("com.apple.contacts."):] if entity.startswith("com.apple.contacts.") else None
    owners = record.get("contact")
    if kind == "Contact":
        return "0"
    if kind == "Group":
        return "Group/0"
    if kind in CONTACT_PROPERTIES and isinstance(owners, list) and owners and isinstance(owners[0], str):
        return "%d/%s/0" % (CONTACT_PROPERTIES[kind], owners[0])
    return None


def refused(data_class, record):
    """A new record the phone does not take (it answers "-1" for it and keeps nothing): a contact
    group without a name."""
    return (data_class == "com.apple.Contacts" and record.get(ENTITY) == "com.apple.contacts.Group"
            and not record.get("name"))


def drop_contact(records, contact_id):
    """As the phone's address book does when a contact goes: its properties go with it and the
    groups no longer list it."""
    for key, record in list(records.items()):
        if not isinstance(record, dict):
            continue
        if record.get("contact") == [contact_id]:
            del records[key]
        elif isinstance(record.get("members"), list) and contact_id in record["members"]:
            record["members"] = [m for m in record["members"] if m != contact_id]


def store_path(ch, data_class):
    return ch.path("sync", data_class + ".plist")


def load(ch, data_class):
    path = store_path(ch, data_class)
    if not os.path.exists(path):
        return {}
    with open(path, "rb") as f:
        return plistlib.load(f)


def save(ch, data_class, records):
    os.makedirs(ch.path("sync"), exist_ok=True)
    path = store_path(ch, data_class)
    with open(path + ".tmp", "wb") as f:
        plistlib.dump(records, f, fmt=plistlib.FMT_XML, sort_keys=False)
    os.replace(path + ".tmp", path)


def new_id(records, taken, host_id, remap):
    """A free device id shaped like host_id: its last number replaced by one past the largest last
    number of the ids with the same prefix; a property id's owner part ("type/owner/n") follows remap."""
    parts = host_id.split("/")
    if len(parts) == 3 and parts[1] in remap:
        parts[1] = remap[parts[1]]
    prefix = "/".join(parts[:-1]) + "/" if len(parts) > 1 else ""
    highest = -1
    for key in list(records) + list(taken):
        if key.startswith(prefix) and re.fullmatch(r"-?\d+", key[len(prefix):]):
            highest = max(highest, int(key[len(prefix):]))
    return prefix + str(highest + 1)


def process_changes(ch, data_class, changes):
    """Applies the host's changes to the stored records; returns {host id: device id} of the new ones.
    New ids are handed out first (records before their properties, whose ids name their owner), so
    links inside the same batch follow them too."""
    records = load(ch, data_class)
    remap = ch.remap.setdefault(data_class, {})
    new_pairs = {}
    ordered = sorted((k for k, v in changes.items() if isinstance(v, dict)),
                     key=lambda k: len(k.split("/")) >= 3 or (contact_shape(changes[k]) or "").count("/") == 2)
    for host_id in ordered:
        device_id = remap.get(host_id, host_id)
        if device_id not in records and refused(data_class, changes[host_id]):
            new_pairs[host_id] = "-1"
            continue
        if device_id not in records:
            shape = (ID_SHAPES.get(changes[host_id].get(ENTITY)) or contact_shape(changes[host_id])) if "/" not in host_id else None
            device_id = new_id(records, new_pairs.values(), shape or host_id, remap)
        if device_id != host_id:
            remap[host_id] = device_id
            new_pairs[host_id] = device_id
    for host_id, record in changes.items():
        if not isinstance(record, dict):
            if isinstance(record, str):
                # "" (or the placeholder) deletes the record.
                records.pop(remap.get(host_id, host_id), None)
                if data_class == "com.apple.Contacts":
                    drop_contact(records, remap.get(host_id, host_id))
            else:
                standin.log(ch.name, "record %r of %s is not a dictionary: %r" % (host_id, data_class, record))
            continue
        if new_pairs.get(host_id) == "-1":
            continue
        record = dict(record)
        for field in LINK_FIELDS:
            if isinstance(record.get(field), list):
                record[field] = [remap.get(v, v) if isinstance(v, str) else v for v in record[field]]
        records[remap.get(host_id, host_id)] = record
    save(ch, data_class, records)
    return new_pairs


def serve(ch):
    if not ch.dl_version_exchange(VERSION_MAJOR, VERSION_MINOR):
        return
    ch.remap = {}
    while True:
        message = ch.dl_receive()
        name = message[0]
        data_class = message[1] if len(message) > 1 else None
        if name == "SDMessageSyncDataClassWithDevice":
            if data_class in DATA_CLASSES:
                ch.send_plist(["SDMessageSyncDataClassWithComputer", data_class, "SDSyncTypeSlow",
                               "standin-anchor-%d" % len(load(ch, data_class))])
            else:
                ch.send_plist(["SDMessageRefuseToSyncDataClassWithComputer", data_class or "",
                               "The stand-in does not sync this data class"])
        elif name == "SDMessageGetAllRecordsFromDevice":
            ch.send_plist(["SDMessageProcessChanges", data_class, load(ch, data_class), True, {}])
        elif name == "SDMessageAcknowledgeChangesFromDevice":
            ch.send_plist(["SDMessageDeviceReadyToReceiveChanges", data_class])
        elif name == "SDMessageProcessChanges":
            changes = message[2] if len(message) > 2 and isinstance(message[2], dict) else {}
            pairs = process_changes(ch, data_class, changes)
            ch.send_plist(["SDMessageRemapRecordIdentifiers", data_class, pairs if pairs else EMPTY])
        elif name == "SDMessageClearAllRecordsOnDevice":
            save(ch, data_class, {})
            ch.send_plist(["SDMessageDeviceWillClearAllRecords", data_class])
        elif name == "SDMessageFinishSessionOnDevice":
            ch.remap.pop(data_class, None)
            ch.send_plist(["SDMessageDeviceFinishedSession", data_class])
        elif name == "SDMessageCancelSession":
            ch.remap.pop(data_class, None)
        else:
            standin.log(ch.name, "message not served by the stand-in: %r" % (name,))
            return
