INSERT INTO Users (First_Name, Last_Name, Email, Password, Date_Of_Birth, Gender, Role) VALUES
    ('Alice', 'Smith', 'alice@example.com', 'alice1', '1990-01-02 00:00:00', 'Female', 'user'),
    ('Bob', 'Jones', 'bob@example.com', 'bob1', '1991-03-04 00:00:00', 'Male', 'user'),
    ('Carol', 'White', 'carol@example.com', 'carol1', '1992-05-06 00:00:00', 'Female', 'user'),
    ('Dave', 'Brown', 'dave@example.com', 'dave1', '1993-07-08 00:00:00', 'Male', 'user'),
    ('Eve', 'Green', 'eve@example.com', 'eve1', '1994-09-10 00:00:00', 'Female', 'user'),
    ('Ada', 'Smith', 'admin@example.com', 'admin1', '1980-11-12 00:00:00', 'Female', 'admin');
