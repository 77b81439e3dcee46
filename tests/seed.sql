-- Every user's password is secret.
INSERT INTO Users (First_Name, Last_Name, Email, Password, Date_Of_Birth, Gender, Role) VALUES
    ('Alice', 'Smith', 'alice@example.com', '', '1990-01-02 00:00:00', 'Female', 'user'),
    ('Bob', 'Jones', 'bob@example.com', '', '1991-03-04 00:00:00', 'Male', 'user'),
    ('Carol', 'White', 'carol@example.com', '', '1992-05-06 00:00:00', 'Female', 'user'),
    ('Dave', 'Brown', 'dave@example.com', '', '1993-07-08 00:00:00', 'Male', 'user'),
    ('Eve', 'Green', 'eve@example.com', '', '1994-09-10 00:00:00', 'Female', 'user'),
    ('Ada', 'Smith', 'admin@example.com', '', '1980-11-12 00:00:00', 'Female', 'admin');
UPDATE Users SET Password = 'AJS70+UXM2u24Sg10l2yLwEw/0kVKFEBD7Cc54VWxsuO/pTbWzZkX/yhSxBg1oiCiw==';
