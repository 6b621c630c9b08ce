# CSV を書き出す: 作業フォルダ（ドキュメント\InsightPy）に report.csv を作ります
import csv

rows = [["日付", "件数"], ["2026-06-01", 12], ["2026-06-02", 9]]
with open("report.csv", "w", newline="", encoding="utf-8-sig") as f:
    csv.writer(f).writerows(rows)
print("report.csv を作成しました")
