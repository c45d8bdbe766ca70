-- device path: /var/mobile/Library/AddressBook/AddressBookImages.sqlitedb
-- Stand-in for the iPhone (there is no device here): the contact pictures (ABFullSizeImage and
-- ABThumbnailImage, "data" by record_id), read by ZALRELIN.Device.Base.ContactDB. Contact 1 has a
-- 1x1 PNG as its full size image, contact 2 only a thumbnail.
CREATE TABLE ABThumbnailImage (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record_id INTEGER, format INTEGER, derived_from_format INTEGER,
    data BLOB, UNIQUE(record_id, format));
CREATE TABLE ABFullSizeImage (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, record_id INTEGER, crop_x INTEGER, crop_y INTEGER,
    crop_width INTEGER, crop_height INTEGER, data BLOB, UNIQUE(record_id));
INSERT INTO ABFullSizeImage (record_id, crop_x, crop_y, crop_width, crop_height, data) VALUES (1, 0, 0, 1, 1,
    X'89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000D49444154789C63F8CFC0F01F00050001FF89993D1D0000000049454E44AE426082');
INSERT INTO ABThumbnailImage (record_id, format, derived_from_format, data) VALUES (2, 0, 0,
    X'89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000D49444154789C636060F8FF1F00030201FFE6770BAE0000000049454E44AE426082');
