-- The project table that ProjectInformation.GetProjectDB reads over the remote connection.
CREATE DATABASE IF NOT EXISTS db_ta_p0001;

CREATE TABLE IF NOT EXISTS db_ta_p0001.tbl_OEM_Projects (
    ProjectTmsID INT AUTO_INCREMENT PRIMARY KEY,
    ProjectName VARCHAR(255) NOT NULL,
    OemName VARCHAR(255) NOT NULL
);
