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
What the host sends is kept there: a dictionary adds or replaces the record, "" deletes it. The phone
keeps one store per data class, so the same is applied to the database its readers read (see the
Store classes below): AddressBook.sqlitedb for contacts and groups, Calendar.sqlitedb for calendars,
events, alarms and recurrences, Safari's Bookmarks.db for bookmarks; a clear empties the records and
the part of the database the sync serves (each Store says which). A record
id the device holds in neither is a new record: it gets the next free device id of the same shape (the
last number of the id counted up past every one in use in the records, in the database (or ever given
by its table) and in the batch, e.g. "Group/3", "Note/4", "3/1/2"; a calendars record named by a GUID gets
its entity's shape, "1/n" calendar, "2/n" event, "3/n" alarm, "4/n" recurrence; a property's owner part, and
owner lists such as "contact" or "members", follow the ids remapped earlier in the session) and the
pair is reported in SDMessageRemapRecordIdentifiers. A contacts record named by a GUID gets its entity's
shape too: a contact a plain number, a group "Group/n", a property "<property number>/<contact id>/n"
(3 phone, 4 e-mail, 5 address, 12 date, 13 IM, 22 URL, 23 related name, 46 social profile), as the
phone's address book numbers them. A bookmark is named by its external_uuid in Bookmarks.db: a new one
keeps the host's id. A deleted record takes what it owns along (a contact its properties and group
memberships, a calendar its events, an event its alarms and recurrence, a folder its bookmarks); an
event's new recurrence replaces the one it had. A new group without a name is refused: its id is
remapped to "-1" and nothing is kept.
"""
import datetime
import os
import plistlib
import re
import sqlite3
import time
import uuid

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


def drop_linked(records, gone):
    """As the phone does when a record goes: the records it owns go with it (a contact's properties, a
    calendar's events, an event's alarms and recurrence, a folder's bookmarks) and groups no longer list it."""
    for key, record in list(records.items()):
        if key not in records or not isinstance(record, dict):
            continue
        if any(record.get(field) == [gone] for field in LINK_FIELDS if field != "members"):
            del records[key]
            drop_linked(records, key)
        elif isinstance(record.get("members"), list) and gone in record["members"]:
            record["members"] = [m for m in record["members"] if m != gone]


def drop_replaced(records, device_id, record):
    """An event has one recurrence: a new one replaces the recurrence the event had."""
    if record.get(ENTITY) == "com.apple.calendars.Recurrence":
        for key, other in list(records.items()):
            if key != device_id and isinstance(other, dict) and other.get(ENTITY) == record[ENTITY] \
                    and other.get("owner") == record.get("owner"):
                del records[key]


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


def seconds(value):
    """A plist date as seconds since 2001-01-01 UTC (None for no date)."""
    return (value - datetime.datetime(2001, 1, 1)).total_seconds() if isinstance(value, datetime.datetime) else None


def now():
    return time.time() - 978307200


def number(links, prefix):
    """The number of the first id in a list of record ids when it has the prefix ("2/5" -> 5), else None."""
    link = links[0] if isinstance(links, list) and links and isinstance(links[0], str) else ""
    return int(link[len(prefix):]) if link.startswith(prefix) and link[len(prefix):].isdigit() else None


class Store:
    """The database the readers of a data class read (the phone keeps one store per data class): what
    mobilesync adds, changes, deletes and clears is applied to it too. A record id is "<prefix><n>", n
    being the row of the table numbers() names for the prefix."""
    PATH = None
    KEEPS_HOST_IDS = False

    def __init__(self, ch):
        self.db = sqlite3.connect(ch.fs(self.PATH))

    def close(self):
        self.db.commit()
        self.db.close()

    def rows(self, sql, *args):
        return {row[0] for row in self.db.execute(sql, args)}

    def used(self, prefix):
        """The numbers of the prefix's rows, and the highest one its table ever gave (AUTOINCREMENT)."""
        sql, args, table = self.numbers(prefix)
        used = self.rows(sql, *args)
        if table and self.rows("SELECT name FROM sqlite_master WHERE name = 'sqlite_sequence'"):
            used |= self.rows("SELECT seq FROM sqlite_sequence WHERE name = ?", table)
        return used

    def holds(self, device_id):
        prefix, _, n = device_id.rpartition("/")
        sql, args, _table = self.numbers(prefix + "/" if prefix else "")
        return n.isdigit() and int(n) in self.rows(sql, *args)

    def upsert(self, table, n, values, created):
        """Writes values to the table's row n; a new row also gets the values of created."""
        if self.rows("SELECT ROWID FROM %s WHERE ROWID = ?" % table, n):
            self.db.execute("UPDATE %s SET %s WHERE ROWID = ?" % (table, ", ".join(k + " = ?" for k in values)),
                            list(values.values()) + [n])
        else:
            values = dict(values, ROWID=n, **created)
            self.db.execute("INSERT INTO %s (%s) VALUES (%s)" % (table, ", ".join(values), ", ".join("?" * len(values))),
                            list(values.values()))


class ContactsStore(Store):
    """AddressBook.sqlitedb (Base/ContactDB): a contact "n" is ABPerson n, a group "Group/n" ABGroup n, a
    property "p/c/i" the ABMultiValue of property p, contact c, identifier i (with its label and sub-values);
    the pictures are in AddressBookImages.sqlitedb. New records go in the local store (StoreID 0), the
    one the sync serves, and a clear empties it."""
    PATH = "var/mobile/Library/AddressBook/AddressBook.sqlitedb"
    PERSON = {"first name": "First", "middle name": "Middle", "last name": "Last", "maidenname": "PreviousFamilyName",
              "nickname": "Nickname", "title": "Prefix", "suffix": "Suffix", "job title": "JobTitle",
              "company name": "Organization", "department": "Department", "first name yomi": "FirstPhonetic",
              "middle name yomi": "MiddlePhonetic", "last name yomi": "LastPhonetic", "notes": "Note"}
    # The address book's own labels of the preset types ("mobile" is "_$!<Mobile>!$_"); other types
    # and the user's labels are kept as they are.
    LABELS = {"other": "Other", "home": "Home", "work": "Work", "mobile": "Mobile", "main": "Main", "home fax": "HomeFAX",
              "work fax": "WorkFAX", "pager": "Pager", "home page": "HomePage", "anniversary": "Anniversary"}
    ENTRIES = {"street": "Street", "sublocality": "SubLocality", "city": "City", "state": "State", "postal code": "ZIP",
               "country": "Country", "country code": "CountryCode", "user": "username", "service": "service"}

    def __init__(self, ch):
        Store.__init__(self, ch)
        images = ch.fs(self.PATH.replace("AddressBook.", "AddressBookImages."))
        self.images = os.path.exists(images)
        if self.images:
            self.db.execute("ATTACH DATABASE ? AS images", (images,))

    def numbers(self, prefix):
        if prefix == "":
            return "SELECT ROWID FROM ABPerson", (), "ABPerson"
        if prefix == "Group/":
            return "SELECT ROWID FROM ABGroup", (), "ABGroup"
        kind, owner = prefix.split("/")[:2]
        return "SELECT identifier FROM ABMultiValue WHERE property = ? AND record_id = ?", (kind, owner), None

    def name_id(self, table, name):
        """The ROWID of a label or sub-value key, added when the table lacks it."""
        found = self.rows("SELECT ROWID FROM %s WHERE value = ?" % table, name)
        return min(found) if found else self.db.execute("INSERT INTO %s (value) VALUES (?)" % table, (name,)).lastrowid

    def write(self, device_id, record):
        parts = device_id.split("/")
        if len(parts) == 1:
            birthday = seconds(record.get("birthday"))
            values = {column: record.get(key) for key, column in self.PERSON.items()}
            values.update(Birthday=None if birthday is None else "%.0f" % birthday, ModificationDate=now(),
                          Kind=1 if record.get("display as company") == "company" else 0)
            self.upsert("ABPerson", int(device_id), values, {"StoreID": 0, "CreationDate": now(), "GUID": str(uuid.uuid4()).upper()})
            if "image" in record and self.images:
                self.db.execute("DELETE FROM images.ABThumbnailImage WHERE record_id = ?", (int(device_id),))
                self.db.execute("DELETE FROM images.ABFullSizeImage WHERE record_id = ?", (int(device_id),))
                self.db.execute("INSERT INTO images.ABFullSizeImage (record_id, data) VALUES (?, ?)", (int(device_id), record["image"]))
        elif parts[0] == "Group":
            self.upsert("ABGroup", int(parts[1]), {"Name": record.get("name")}, {"StoreID": 0, "guid": str(uuid.uuid4()).upper()})
            self.db.execute("DELETE FROM ABGroupMembers WHERE group_id = ?", (int(parts[1]),))
            for member in record.get("members") or []:
                if member.isdigit():
                    self.db.execute("INSERT INTO ABGroupMembers (group_id, member_type, member_id) VALUES (?, 0, ?)",
                                    (int(parts[1]), int(member)))
        elif parts[1].isdigit():
            kind = record.get("type") or "other"
            label = self.name_id("ABMultiValueLabel", record.get("label") or
                                 ("_$!<%s>!$_" % self.LABELS[kind] if kind in self.LABELS else kind))
            value = record.get("value")
            value = "%.0f" % seconds(value) if isinstance(value, datetime.datetime) else value
            key = (int(parts[2]), int(parts[0]), int(parts[1]))
            found = self.rows("SELECT UID FROM ABMultiValue WHERE identifier = ? AND property = ? AND record_id = ?", *key)
            if found:
                uid = min(found)
                self.db.execute("UPDATE ABMultiValue SET label = ?, value = ? WHERE UID = ?", (label, value, uid))
            else:
                uid = self.db.execute("INSERT INTO ABMultiValue (identifier, property, record_id, label, value) VALUES (?, ?, ?, ?, ?)",
                                      key + (label, value)).lastrowid
            self.db.execute("DELETE FROM ABMultiValueEntry WHERE parent_id = ?", (uid,))
            for field, name in self.ENTRIES.items():
                if record.get(field):
                    self.db.execute("INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (?, ?, ?)",
                                    (uid, self.name_id("ABMultiValueEntryKey", name), record[field]))

    def delete(self, device_id):
        parts = device_id.split("/")
        if len(parts) == 1 and device_id.isdigit():
            n = int(device_id)
            self.db.execute("DELETE FROM ABMultiValueEntry WHERE parent_id IN (SELECT UID FROM ABMultiValue WHERE record_id = ?)", (n,))
            for sql in ("DELETE FROM ABMultiValue WHERE record_id = ?", "DELETE FROM ABGroupMembers WHERE member_id = ?",
                        "DELETE FROM ABPerson WHERE ROWID = ?") + (("DELETE FROM images.ABFullSizeImage WHERE record_id = ?",
                        "DELETE FROM images.ABThumbnailImage WHERE record_id = ?") if self.images else ()):
                self.db.execute(sql, (n,))
        elif parts[0] == "Group" and len(parts) == 2:
            self.db.execute("DELETE FROM ABGroupMembers WHERE group_id = ?", (parts[1],))
            self.db.execute("DELETE FROM ABGroup WHERE ROWID = ?", (parts[1],))
        elif len(parts) == 3:
            key = (parts[2], parts[0], parts[1])
            self.db.execute("DELETE FROM ABMultiValueEntry WHERE parent_id IN (SELECT UID FROM ABMultiValue"
                            " WHERE identifier = ? AND property = ? AND record_id = ?)", key)
            self.db.execute("DELETE FROM ABMultiValue WHERE identifier = ? AND property = ? AND record_id = ?", key)

    def clear(self):
        for n in self.rows("SELECT ROWID FROM ABPerson WHERE StoreID = 0"):
            self.delete(str(n))
        for n in self.rows("SELECT ROWID FROM ABGroup WHERE StoreID = 0"):
            self.delete("Group/%d" % n)


class CalendarsStore(Store):
    """Calendar.sqlitedb (Base/CalendarDB): "1/n" is Calendar n (new ones in the local store), "2/n"
    CalendarItem n (an event; its place a Location row), "3/n" Alarm n of the event its owner names,
    "4/n" Recurrence n. A clear deletes the events with their alarms and recurrences and the calendars
    left empty (the reminders stay)."""
    PATH = "var/mobile/Library/Calendar/Calendar.sqlitedb"
    TABLES = {"1/": "Calendar", "2/": "CalendarItem", "3/": "Alarm", "4/": "Recurrence"}
    FREQUENCIES = {"DAILY": 1, "WEEKLY": 2, "MONTHLY": 3, "YEARLY": 4}

    def numbers(self, prefix):
        table = self.TABLES.get(prefix)
        return ("SELECT ROWID FROM %s" % table if table else "SELECT 0 WHERE 0"), (), table

    def write(self, device_id, record):
        prefix, n = device_id[:2], int(device_id[2:])
        if prefix == "1/":
            local = self.rows("SELECT ROWID FROM Store WHERE type = 0")
            self.upsert("Calendar", n, {"title": record.get("title")},
                        {"store_id": min(local) if local else None, "UUID": str(uuid.uuid4()).upper()})
        elif prefix == "2/":
            all_day = int(record.get("all day") or 0)
            place = self.db.execute("SELECT location_id FROM CalendarItem WHERE ROWID = ?", (n,)).fetchone()
            place = place[0] if place and place[0] else None
            if record.get("location") and place:
                self.db.execute("UPDATE Location SET title = ? WHERE ROWID = ?", (record["location"], place))
            elif record.get("location"):
                place = self.db.execute("INSERT INTO Location (title, item_owner_id) VALUES (?, ?)", (record["location"], n)).lastrowid
            values = {"summary": record.get("summary"), "description": record.get("description"), "url": record.get("url"),
                      "start_date": seconds(record.get("start date")), "end_date": seconds(record.get("end date")),
                      "start_tz": "_float" if all_day else record.get("start date.timezone"), "all_day": all_day,
                      "calendar_id": number(record.get("calendar"), "1/"), "location_id": place if record.get("location") else None,
                      "orig_item_id": number(record.get("main event"), "2/") or 0, "orig_date": seconds(record.get("original date")),
                      "last_modified": now()}
            guid = str(uuid.uuid4()).upper()
            self.upsert("CalendarItem", n, values, {"entity_type": 2, "UUID": guid, "unique_identifier": guid, "creation_date": now()})
        elif prefix == "3/":
            self.upsert("Alarm", n, {"trigger_interval": record.get("triggerduration"),
                                     "calendaritem_owner_id": number(record.get("owner"), "2/")},
                        {"type": 0, "UUID": str(uuid.uuid4()).upper()})
        elif prefix == "4/":
            owner = number(record.get("owner"), "2/")
            days = ",".join("%d%s" % (freq, day) for day, freq in zip(record.get("bydaydays") or [], record.get("bydayfreq") or []))
            monthdays = ",".join(str(day) for day in record.get("bymonthday") or [])
            specifier = ";".join(part for part in ("D=" + days if days else "", "M=" + monthdays if monthdays else "") if part)
            self.db.execute("DELETE FROM Recurrence WHERE owner_id = ? AND ROWID <> ?", (owner, n))
            self.upsert("Recurrence", n, {"frequency": self.FREQUENCIES.get(str(record.get("frequency")).upper()),
                                          "interval": record.get("interval") or 1, "end_date": seconds(record.get("until")),
                                          "specifier": specifier or None, "owner_id": owner, "count": 0},
                        {"UUID": str(uuid.uuid4()).upper()})

    def delete(self, device_id):
        prefix, n = device_id[:2], device_id[2:]
        if prefix == "1/":
            for event in self.rows("SELECT ROWID FROM CalendarItem WHERE calendar_id = ?", n):
                self.delete("2/%d" % event)
        elif prefix == "2/":
            self.db.execute("DELETE FROM Alarm WHERE calendaritem_owner_id = ?", (n,))
            self.db.execute("DELETE FROM Recurrence WHERE owner_id = ?", (n,))
        if prefix in self.TABLES:
            self.db.execute("DELETE FROM %s WHERE ROWID = ?" % self.TABLES[prefix], (n,))

    def clear(self):
        for event in self.rows("SELECT ROWID FROM CalendarItem WHERE ifnull(entity_type, 0) <> 3"):
            self.delete("2/%d" % event)
        self.db.execute("DELETE FROM Calendar WHERE ROWID NOT IN (SELECT calendar_id FROM CalendarItem WHERE calendar_id IS NOT NULL)")


class BookmarksStore(Store):
    """Safari's Bookmarks.db (Base/BookmarkDB): a record is the row whose external_uuid (the sync identity
    the readers give) is its id; a new record keeps the host's id as its external_uuid and its row takes
    the next free id. A folder's num_children follows its children; a deleted folder takes its
    bookmarks along; a clear keeps the root and Safari's own folders, as BookmarkDB.ClearAll does."""
    PATH = "var/mobile/Library/Safari/Bookmarks.db"
    KEEPS_HOST_IDS = True

    def holds(self, device_id):
        return bool(self.rows("SELECT id FROM bookmarks WHERE external_uuid = ?", device_id))

    def write(self, device_id, record):
        parent = self.rows("SELECT id FROM bookmarks WHERE external_uuid = ?", (record.get("parent") or [""])[0])
        values = {"title": record.get("name"), "url": record.get("url"), "parent": min(parent) if parent else 0,
                  "type": 1 if record.get(ENTITY) == "com.apple.bookmarks.Folder" else 0,
                  "order_index": record.get("position") or 0, "last_modified": now()}
        if self.holds(device_id):
            self.db.execute("UPDATE bookmarks SET %s WHERE external_uuid = ?" % ", ".join(k + " = ?" for k in values),
                            list(values.values()) + [device_id])
        else:
            values["external_uuid"] = device_id
            self.db.execute("INSERT INTO bookmarks (%s) VALUES (%s)" % (", ".join(values), ", ".join("?" * len(values))),
                            list(values.values()))
        self.count_children()

    def delete(self, device_id):
        gone = list(self.rows("SELECT id FROM bookmarks WHERE external_uuid = ? AND id <> 0", device_id))
        while gone:
            row = gone.pop()
            gone.extend(self.rows("SELECT id FROM bookmarks WHERE parent = ?", row))
            self.db.execute("DELETE FROM bookmarks WHERE id = ?", (row,))
        self.count_children()

    def clear(self):
        for row in self.rows("SELECT external_uuid FROM bookmarks WHERE id <> 0 AND ifnull(deletable, 1) <> 0"
                             " AND ifnull(special_id, 0) = 0"):
            self.delete(row)

    def count_children(self):
        self.db.execute("UPDATE bookmarks SET num_children = (SELECT count(*) FROM bookmarks c WHERE c.parent = bookmarks.id) WHERE type = 1")


STORES = {"com.apple.Contacts": ContactsStore, "com.apple.Calendars": CalendarsStore, "com.apple.Bookmarks": BookmarksStore}


def open_store(ch, data_class):
    """The database store of the data class; None when the class has none or the device folder lacks it."""
    kind = STORES.get(data_class)
    return kind(ch) if kind and os.path.exists(ch.fs(kind.PATH)) else None


def new_id(records, taken, host_id, remap, store):
    """A free device id shaped like host_id: its last number replaced by one past the largest number in
    use (or ever given by the store) among the ids with the same prefix, in the records, the store and
    the ids given in this batch; a property id's owner part ("type/owner/n") follows remap."""
    parts = host_id.split("/")
    if len(parts) == 3 and parts[1] in remap:
        parts[1] = remap[parts[1]]
    prefix = "/".join(parts[:-1]) + "/" if len(parts) > 1 else ""
    used = store.used(prefix) if store else set()
    for key in list(records) + list(taken):
        if key.startswith(prefix) and re.fullmatch(r"-?\d+", key[len(prefix):]):
            used.add(int(key[len(prefix):]))
    return prefix + str(max(used | {-1}) + 1)


def process_changes(ch, data_class, changes):
    """Applies the host's changes to the stored records and to the class's database; returns {host id:
    device id} of the new ones. New ids are handed out first (records before their properties, whose
    ids name their owner), so links inside the same batch follow them too; the deletions come last."""
    records = load(ch, data_class)
    store = open_store(ch, data_class)
    remap = ch.remap.setdefault(data_class, {})
    new_pairs = {}
    taken = set()
    ordered = sorted((k for k, v in changes.items() if isinstance(v, dict)),
                     key=lambda k: len(k.split("/")) >= 3 or (contact_shape(changes[k]) or "").count("/") == 2)
    for host_id in ordered:
        device_id = remap.get(host_id, host_id)
        held = device_id in records or (store is not None and store.holds(device_id))
        if not held and refused(data_class, changes[host_id]):
            new_pairs[host_id] = "-1"
            continue
        if not held and not (store and store.KEEPS_HOST_IDS):
            shape = (ID_SHAPES.get(changes[host_id].get(ENTITY)) or contact_shape(changes[host_id])) if "/" not in host_id else None
            device_id = new_id(records, taken, shape or host_id, remap, store)
        taken.add(device_id)
        if device_id != host_id:
            remap[host_id] = device_id
            new_pairs[host_id] = device_id
    for host_id in ordered:
        if new_pairs.get(host_id) == "-1":
            continue
        record = dict(changes[host_id])
        for field in LINK_FIELDS:
            if isinstance(record.get(field), list):
                record[field] = [remap.get(v, v) if isinstance(v, str) else v for v in record[field]]
        device_id = remap.get(host_id, host_id)
        records[device_id] = record
        drop_replaced(records, device_id, record)
        if store:
            store.write(device_id, record)
    for host_id, record in changes.items():
        if isinstance(record, str):
            # "" (or the placeholder, or from iOS 13 a contact's "SSync/C/<guid>") deletes the record.
            records.pop(remap.get(host_id, host_id), None)
            drop_linked(records, remap.get(host_id, host_id))
            if store:
                store.delete(remap.get(host_id, host_id))
        elif not isinstance(record, dict):
            standin.log(ch.name, "record %r of %s is not a dictionary: %r" % (host_id, data_class, record))
    save(ch, data_class, records)
    if store:
        store.close()
    return new_pairs


def clear_all(ch, data_class):
    save(ch, data_class, {})
    store = open_store(ch, data_class)
    if store:
        store.clear()
        store.close()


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
            clear_all(ch, data_class)
            ch.send_plist(["SDMessageDeviceWillClearAllRecords", data_class])
        elif name == "SDMessageFinishSessionOnDevice":
            ch.remap.pop(data_class, None)
            ch.send_plist(["SDMessageDeviceFinishedSession", data_class])
        elif name == "SDMessageCancelSession":
            ch.remap.pop(data_class, None)
        else:
            standin.log(ch.name, "message not served by the stand-in: %r" % (name,))
            return
